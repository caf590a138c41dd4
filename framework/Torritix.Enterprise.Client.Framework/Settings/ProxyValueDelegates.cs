using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Writes a proxy setting's value where it lives and answers how that went.
    /// </summary>
    public delegate Result SetProxyValueDelegate(object value);

    /// <summary>
    /// Writes a proxy setting's value; a failure is an exception.
    /// </summary>
    public delegate void SimpleSetProxyValueDelegate(object value);

    /// <summary>
    /// Reads a proxy setting's value where it lives.
    /// </summary>
    public delegate object GetProxyValueDelegate();
}
