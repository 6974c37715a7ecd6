/*
 * Choices a rule-conflict prompt can return; Cancel, listed first, is the zero default.
 */
namespace BRAVAVO.GUI
{
    public enum RuleConflictDialogResult
    {
        Cancel,
        Sign,
        Encrypt,
        SignAndEncrypt,
        SendUnsecured
    }
}
