/*
 * Generic contract that turns a value of any type into a string and a string back into a value of
 * a requested type.
 */
namespace Torritix.Digital.Delivery.Core.Interfaces
{
    public interface IObjectSerializationProvider
    {
        string Serialize<T>(T dataToSerialize);

        T Deserialize<T>(string xmlText);
    }
}
