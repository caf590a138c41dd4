namespace Torritix.TechHub.Sdk.Common.DataManager;

/// <summary>Values as SQLite stores them.</summary>
public static class SqliteExtensions
{
    /// <summary>SQLite has no boolean type: true and false are stored as the integers 1 and 0.</summary>
    public enum SqliteType
    {
        False = 0,
        True = 1
    }
}
