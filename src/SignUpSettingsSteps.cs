/// <summary>
/// The setup steps after sign-up, in the order SignUpSettingsManager goes through them.
/// </summary>
public enum SignUpSettingsSteps
{
    Greet,
    LinkAccount,
    AccountLinkedInterstep,
    AudioSetup,
    Complete
}
