/*
 * Base for extra data carried alongside a config item; its serialize hooks do nothing, so
 * subclasses override them to persist their own fields.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.Configuration
{
    [ExcludeFromCodeCoverage]
    public class ConfigMetadata : ISelfSerializable
    {
        public virtual void Serialize(ISelfSerializer objWriter)
        {
        }

        public virtual void Deserialize(ISelfDeserializer objReader)
        {
        }
    }
}
