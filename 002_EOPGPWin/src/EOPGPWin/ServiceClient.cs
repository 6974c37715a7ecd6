/*
 * Sends a file path from a second program copy to the running copy over a net.tcp WCF call. Call
 * ConfigWCF on the single instance before DecryptVerify, and ShutDownWCF after it. Each ConfigWCF
 * builds a new proxy.
 */
using EOPGPWin.EOPGPDesktopServiceReference;
using System;
using System.ServiceModel;
using BRAVAVO.Logic;
using WcfServiceLibraryEOPGP;

namespace EOPGPWin
{
    public class ServiceClient
    {
        static readonly ServiceClient _instance;
        static ServiceClient() { _instance = new ServiceClient(); }
        private ServiceClient() { }

        EOPGPWin.EOPGPDesktopServiceReference.DesktopServiceClient _proxy = null;

        public static ServiceClient Instance
        {
            get { return _instance; }
        }

        public void ConfigWCF()
        {
            NetTcpBinding binding = new NetTcpBinding();
            // 10000 ms, that is ten seconds, for both sending and opening.
            binding.SendTimeout = new TimeSpan(0, 0, 0, 0, 10000);
            binding.OpenTimeout = new TimeSpan(0, 0, 0, 0, 10000);
            binding.MaxReceivedMessageSize = 10000;
            binding.ReaderQuotas.MaxStringContentLength = 10000;
            binding.ReaderQuotas.MaxDepth = 10000;
            binding.ReaderQuotas.MaxArrayLength = 10000;

            EndpointAddress endpoint = new EndpointAddress(EOPGPConsts.ReceiverLoopbackUri);

            _proxy = new EOPGPDesktopServiceReference.DesktopServiceClient(binding, endpoint);
        }

        public void ShutDownWCF()
        {
            try
            {
                // Any exception from Close is ignored, and in that case _proxy is left set.
                _proxy.Close();
                _proxy = null;
            }
            catch (Exception)
            {
            }
        }

        public void DecryptVerify(string path)
        {
            // Sends a one-element array holding the given path.
            _proxy.Decrypt(new string[] { path });
        }
    }
}
