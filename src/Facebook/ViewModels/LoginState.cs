/*
 * Login outcomes, numbered from Success as 0 through Unknown as 5.
 */
namespace Facebook.ViewModels
{
    public enum LoginState
    {
        Success,
        IncorrectCredentials,
        MachineApprovalNeeded,
        AccountNeedsConfirming,
        LocationVerificationNeeded,
        Unknown,
    }
}
