namespace Torritix.Obviria.Update
{
    public enum BitLockerProtection
    {
        NotApplicable,
        Disabled,
        Enabled,
        AllFeaturesProtected
    }
}
