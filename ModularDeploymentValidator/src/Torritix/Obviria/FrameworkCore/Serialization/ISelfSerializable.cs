namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    /// Defines methods and properties to make serializable and deserializable itself.
    /// </summary>
    public interface ISelfSerializable
    {
        /// <summary>
        /// converts this instance to its serialized format.
        /// </summary>
        /// <param name="objWriter"> specified serialized from.</param>
        void Serialize(ISelfSerializer objWriter);

        /// <summary>
        /// converts from serialized format to this instance.
        /// </summary>
        /// <param name="objReader">source of serialized from.</param>
        void Deserialize(ISelfDeserializer objReader);
    }
}
