using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    /// The domain and name parts of an account written as "DOMAIN\Name".
    /// </summary>
    public sealed class UserAccountInfo
    {
        public string Domain { get; }

        public string Name { get; }

        public UserAccountInfo(NTAccount account)
        {
            var value = account.Value;
            var separator = value.IndexOf('\\');
            Domain = separator < 0 ? string.Empty : value.Substring(0, separator);
            Name = value.Substring(separator + 1);
        }
    }
}
