namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Values are spaced by ten and rise with sensitivity, so comparisons such as "at least
    /// Restricted" can use numeric order.
    /// </summary>
    public enum DataClassificationId
    {
        Public = 10,
        Internal = 20,
        Restricted = 30,
        HighlyRestricted = 40
    }
}
