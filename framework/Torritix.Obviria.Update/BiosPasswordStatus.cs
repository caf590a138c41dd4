namespace Torritix.Obviria.Update
{
    public enum BiosPasswordStatus
    {
        NotSet,
        Set,
        None,
        NotApplicable
    }
}
