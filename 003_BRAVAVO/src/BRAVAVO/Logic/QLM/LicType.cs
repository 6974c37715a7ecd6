namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// The licence state. NoLicense (0) is the valid licence with no time limit (GUI/Options.cs
    /// tests for 0); Subscription runs for LicManager.DaysLeft days; Missing means no valid key.
    /// </summary>
    public enum LicType
    {
        NoLicense = 0,
        Subscription,
        Expired,
        Missing
    }
}
