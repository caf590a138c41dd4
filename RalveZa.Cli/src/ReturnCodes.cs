namespace RalveZa.Cli
{
    /// <summary>
    /// The CLI's exit codes.
    /// </summary>
    public enum ReturnCodes
    {
        Success = 0,
        Failure = 1,
        RebootRequired = 2,
        FailedToConfigureReadOnlySetting = 3,
    }
}
