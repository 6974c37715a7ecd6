using System.ServiceModel;
using System.ServiceModel.Channels;
using WcfServiceLibraryEOPGP;

namespace EOPGPWin.EOPGPDesktopServiceReference
{
    public class DesktopServiceClient : ClientBase<IDesktopService>, IDesktopService
    {
        public DesktopServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public void DisplayKeyManagementWindow() { Channel.DisplayKeyManagementWindow(); }
        public void SignEncrypt(string[] listOfFiles) { Channel.SignEncrypt(listOfFiles); }
        public void Encrypt(string[] listOfFiles) { Channel.Encrypt(listOfFiles); }
        public void Sign(string[] listOfFiles) { Channel.Sign(listOfFiles); }
        public void Decrypt(string[] listOfFiles) { Channel.Decrypt(listOfFiles); }
        public void Verify(string[] listOfFiles) { Channel.Verify(listOfFiles); }
        public void ImportKeys(string[] listOfFiles) { Channel.ImportKeys(listOfFiles); }
    }
}
