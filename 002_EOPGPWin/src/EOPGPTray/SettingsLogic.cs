using System.Windows.Forms;
using Microsoft.Win32;

namespace EOPGPTray
{
    /// <summary>
    /// Start with Windows is this program's value in the user's Run key.
    /// </summary>
    class SettingsLogic
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string ValueName = "EOPGPWin";

        public static SettingsLogic Instance { get; } = new SettingsLogic();

        public bool StartWithWindows
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                    return key?.GetValue(ValueName) != null;
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (value)
                        key.SetValue(ValueName, "\"" + Application.ExecutablePath + "\"");
                    else
                        key.DeleteValue(ValueName, false);
                }
            }
        }
    }
}
