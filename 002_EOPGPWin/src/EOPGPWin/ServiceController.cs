/*
 * Hosts the desktop WCF service in the running copy, at the loopback address that ServiceClient
 * also connects to. InitService opens a ServiceHost on that base address with one net.tcp endpoint
 * and a metadata behaviour. If opening fails with a communication or socket error, the host is
 * aborted and the error is only written to the console. ShutDownService closes the host and needs
 * InitService to have run first.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using WcfServiceLibraryEOPGP;
using BRAVAVO.Logic;

namespace EOPGPWin
{
    public sealed class ServiceController
    {
        static readonly ServiceController _instance;
        /// <summary>
        /// Static, so all calls share this one host reference. It is null until InitService runs
        /// and again after ShutDownService.
        /// </summary>
        static System.ServiceModel.ServiceHost _serviceHost = null;

        static ServiceController()
        {
            _instance = new ServiceController();
        }
        private ServiceController() { }

        public static ServiceController Instance
        {
            get
            {
                return _instance;
            }
        }

        public void InitService()
        {
            Uri baseAddress = new Uri(EOPGPConsts.ReceiverLoopbackUri);
            _serviceHost = new ServiceHost(typeof(DesktopService), new System.Uri[] { baseAddress });

            try
            {
                _serviceHost.AddServiceEndpoint(typeof(WcfServiceLibraryEOPGP.IDesktopService), new NetTcpBinding(), EOPGPConsts.ServiceUri);

                ServiceMetadataBehavior behavior = new ServiceMetadataBehavior();
                _serviceHost.Description.Behaviors.Add(behavior);

                // Start the ServiceHost
                _serviceHost.Open();
            }
            // Mono reports a port already in use as a SocketException.
            catch (Exception ce) when (ce is CommunicationException || ce is System.Net.Sockets.SocketException)
            {
                Console.WriteLine("An exception occurred: {0}", ce.Message);
                // Abort drops the half-opened host without the graceful close that Close performs.
                _serviceHost.Abort();
            }
        }

        public void ShutDownService()
        {
            _serviceHost.Close();
            _serviceHost = null;
        }
    }
}
