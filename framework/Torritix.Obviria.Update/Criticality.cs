namespace Torritix.Obviria.Update
{
    /// <summary>The catalog's criticality names of an update.</summary>
    public enum Criticality
    {
        Optional,
        Recommended,
        Urgent
    }
}
