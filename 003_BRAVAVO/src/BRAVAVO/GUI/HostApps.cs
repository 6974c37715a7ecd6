namespace BRAVAVO.GUI
{
    /// <summary>
    /// The program hosting the shared windows. QL_KEYMAP is the desktop app's name for itself and
    /// gets the desktop behaviour.
    /// </summary>
    public enum HostApps
    {
        Outlook,
        EOPGPWin,
        QL_KEYMAP = EOPGPWin
    }
}
