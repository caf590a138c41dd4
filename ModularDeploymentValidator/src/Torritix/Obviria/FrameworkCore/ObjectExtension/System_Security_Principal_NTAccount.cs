/*
 * Builds a UserAccountInfo from an NTAccount and joins its Name and Domain with an at sign.
 */
using Torritix.Obviria.FrameworkCore.Security;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Security_Principal_NTAccount
    {
        public static string GetUserPrincipalName(this NTAccount obj)
        {
            var userInfo = obj.GetUserAccountInfo();
            // For example Name "user1" and Domain "CORP" give "user1@CORP".
            return userInfo.Name + "@" + userInfo.Domain;
        }

        public static UserAccountInfo GetUserAccountInfo(this NTAccount obj)
        {
            return new UserAccountInfo(obj);
        }
    }
}
