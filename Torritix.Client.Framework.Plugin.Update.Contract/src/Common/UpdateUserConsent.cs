/*
 * Consent states for IUpdate's SetConsent and GetConsent; zero, the default, is Undefined.
 */
namespace Torritix.Client.Framework.Plugin.Update.Contract.Common
{
    public enum UpdateUserConsent
    {
        Undefined = 0,
        NotRequired = 1,
        YesNo = 2,
        YesNoPostpone = 3,
        Approved = 4,
        Unknown = 5
    }
}
