using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BRAVAVOContextMenu {
  /// <summary>
  /// Singleton that starts the desktop app directly. It is used when the app's local service cannot
  /// be reached. Each public method only picks the operation name passed as the first argument.
  /// </summary>
  public class DesktopAppController {
    private static readonly DesktopAppController instance;

    static DesktopAppController() {
      instance = new DesktopAppController();
    }

    private DesktopAppController() {}

    public static DesktopAppController Instance => instance;

    public void SignEncrypt(IEnumerable<string> files) {
      var operationName = "SignEncrypt";
      StartWinApp(files, operationName);
    }

    public void Sign(IEnumerable<string> files) {
      var operationName = "Sign";
      StartWinApp(files, operationName);
    }

    public void Encrypt(IEnumerable<string> files) {
      var operationName = "Encrypt";
      StartWinApp(files, operationName);
    }

    public void Decrypt(IEnumerable<string> files) {
      var operationName = "Decrypt";
      StartWinApp(files, operationName);
    }

    public void Verify(IEnumerable<string> files) {
      var operationName = "Verify";
      StartWinApp(files, operationName);
    }

    public void ImportKeys(IEnumerable<string> files) {
      var operationName = "ImportKeys";
      StartWinApp(files, operationName);
    }

    public void DisplayKeyManagementWindow(IEnumerable<string> files) {
      var operationName = "DisplayKeyManagementWindow";
      StartWinApp(files, operationName);
    }

    /// <summary>
    /// Each path goes as its own quoted argument after the operation, so a comma in a name stays.
    /// For example, files a.txt and b.txt give: Sign "a.txt" "b.txt". With no install location in
    /// the registry the exe is started by its name alone.
    /// </summary>
    private void StartWinApp(IEnumerable<string> files, string operationParam) {
      var exeLocation = Path.Combine(GetExeLocation() ?? "", "EOPGPWin.exe");
      var myFilesArg = string.Join("\" \"", files.ToArray());
      var processStartInfo = new ProcessStartInfo(exeLocation, operationParam + " \"" + myFilesArg + "\"");

      Process.Start(processStartInfo);
    }

    /// <summary>
    /// Returns null when the key or its Path value is missing. The finally block releases both keys
    /// on every path, including the early return.
    /// </summary>
    public string GetExeLocation() {
      var registryPath = "SOFTWARE\\Zaltenor, LLC\\Zaltenor OpenPGP";
      var registryKey = "Path";
      var registryHive = RegistryHive.LocalMachine;

      // The 32-bit view: WOW6432Node on a 64-bit system, the key itself on a 32-bit one.
      RegistryView registryView = RegistryView.Registry32;

      RegistryKey rk = null;
      RegistryKey key = null;

      try {
        rk = RegistryKey.OpenBaseKey(registryHive, registryView);
        key = rk.OpenSubKey(registryPath);
        if (key == null) {
          return null;
        }

        return key.GetValue(registryKey) as string;
      }
      finally {
        if (rk != null) {
          rk.Close();
          rk.Dispose();
          rk = null;
        }

        if (key != null) {
          key.Close();
          key.Dispose();
          key = null;
        }
      }
    }
  }
}
