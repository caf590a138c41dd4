namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    ///     Represents the method that reads an item named <paramref name="strName" /> from a deserializer.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    /// <param name="objDeserializer">source to read from.</param>
    /// <param name="strName">item name.</param>
    /// <returns>the value of the item.</returns>
    public delegate T ReadEntry<out T>(ISelfDeserializer objDeserializer, string strName);
}
