using System.ServiceModel;

namespace WcfServiceLibraryEOPGP
{
    /// <summary>
    /// The desktop app's operations; the names, the parameter names and the default namespace
    /// are the wire format the context menu's client uses.
    /// </summary>
    [ServiceContract]
    public interface IDesktopService
    {
        [OperationContract]
        void DisplayKeyManagementWindow();

        [OperationContract]
        void SignEncrypt(string[] listOfFiles);

        [OperationContract]
        void Encrypt(string[] listOfFiles);

        [OperationContract]
        void Sign(string[] listOfFiles);

        [OperationContract]
        void Decrypt(string[] listOfFiles);

        [OperationContract]
        void Verify(string[] listOfFiles);

        [OperationContract]
        void ImportKeys(string[] listOfFiles);
    }
}
