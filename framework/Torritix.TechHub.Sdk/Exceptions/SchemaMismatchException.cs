namespace Torritix.TechHub.Sdk.Exceptions.DataManager
{
    /// <summary>A table exists with another schema or version than the one asked for.</summary>
    public class SchemaMismatchException : DataStoreException
    {
        public SchemaMismatchException(string message) : base(message) { }
    }
}
