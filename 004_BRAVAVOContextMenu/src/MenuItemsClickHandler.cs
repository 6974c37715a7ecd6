/*
 * Runs the OpenPGP operation chosen from the shell menu, first through the local desktop service
 * and otherwise by starting the desktop program. Each click method calls ConfigWCF to build a new
 * client in _client, calls the matching service operation with the selected paths, and in finally
 * calls ShutDownWCF to close and clear it. If connecting fails with EndpointNotFoundException or
 * SocketException, the same paths go to DesktopAppController, which starts the exe with the
 * matching operation name. Any other exception is swallowed, so the click ends without a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using BRAVAVOContextMenu.ServiceReference1;

namespace BRAVAVOContextMenu {
  public class MenuItemsClickHandler {
    private static readonly MenuItemsClickHandler instance;
    /// <summary>
    /// Set by ConfigWCF and closed and cleared by ShutDownWCF, so it holds a client only during one
    /// click.
    /// </summary>
    private DesktopServiceClient _client;

    static MenuItemsClickHandler() {
      instance = new MenuItemsClickHandler();
    }

    private MenuItemsClickHandler() {}

    public static MenuItemsClickHandler Instance => instance;

    public void ImportKeysClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        // The service contract takes string[], so the selection is copied into an array here.
        _client.ImportKeys(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.ImportKeys(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void OpenKeyManagementWindowClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        // This service operation takes no paths; the selection is used only by the fallback below.
        _client.DisplayKeyManagementWindow();
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.DisplayKeyManagementWindow(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void OpenPGPSignEncryptClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        _client.SignEncrypt(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.SignEncrypt(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void OpenPGPEncryptClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        _client.Encrypt(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.Encrypt(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void OpenPGPSignClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        _client.Sign(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.Sign(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void DecryptClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        _client.Decrypt(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.Decrypt(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    public void VerifyClick(IEnumerable<string> selectedItemPaths) {
      try {
        ConfigWCF();
        _client.Verify(selectedItemPaths.ToArray());
      }
      catch (Exception e) when (e is EndpointNotFoundException || e is SocketException) {
        DesktopAppController.Instance.Verify(selectedItemPaths);
      }
      catch (Exception) {
      }
      finally {
        ShutDownWCF();
      }
    }

    private void ConfigWCF() {
      // 10000 ms means a 10 second limit for opening and for sending, and received messages may be
      // at most 10000 bytes.
      var nb = new NetTcpBinding {
        SendTimeout = new TimeSpan(0, 0, 0, 0, 10000),
        OpenTimeout = new TimeSpan(0, 0, 0, 0, 10000),
        MaxReceivedMessageSize = 10000
      };

      nb.ReaderQuotas.MaxStringContentLength = 10000;
      nb.ReaderQuotas.MaxDepth = 10000;
      nb.ReaderQuotas.MaxArrayLength = 10000;

      // The fallback runs when nothing accepts connections at this fixed local port.
      var ep = new EndpointAddress("net.tcp://localhost:9182/EOPGP/DesktopService");

      _client = new DesktopServiceClient(nb, ep);
    }

    private void ShutDownWCF() {
      try {
        // Close can throw, for example on a faulted channel; the catch below swallows that.
        _client.Close();
        _client = null;
      }
      catch (Exception) {
      }
    }
  }
}
