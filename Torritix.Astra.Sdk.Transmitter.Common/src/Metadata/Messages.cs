namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public enum MessageSchemaType
    {
        Application = 1,
        System = 2,
    }

    public enum MessageSchemaVersion
    {
        V1 = 1,
    }
}
