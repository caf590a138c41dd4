namespace MiviTia.Communication.Shell
{
    /// <summary>
    /// Which shell library ShellCommunication loads: the direct one, the packaged RPC one or the
    /// native RPC one.
    /// </summary>
    public enum ShellType
    {
        eDirect,
        eRPCUniversal,
        eRPCNative
    }
}
