/*
 * Exposes the update plugin's settings as typed properties backed by the static stored values in
 * PersistConfiguration. Flags, dates and component IDs pass straight through. The consent and
 * postpone arrays are stored as JSON text: they are serialized on each set and parsed again on
 * each get.
 */
namespace Torritix.Client.Framework.Plugin.Update.Configurations
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json;
    using Torritix.Client.Framework.Plugin.Update.Contract.Configurations;

    public class Configuration : ConfigurationBase, IConfiguration
    {
        public const string FileName = "UpdatePlugin.cfg";

        public const string DefaultConfigFolder = "Config";

        /// <summary>
        /// Reports PersistConfiguration as the type that holds the stored values these properties
        /// read and write.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override Type GetInternalConfigurationType()
        {
            return typeof(PersistConfiguration);
        }

        public bool IsEnabled
        {
            get => PersistConfiguration.IsEnabled;
            set => PersistConfiguration.IsEnabled = value;
        }

        public DateTime? EnableAt
        {
            get => PersistConfiguration.EnableAt;
            set => PersistConfiguration.EnableAt = value;
        }

        public ComponentConsent[] ComponentConsent
        {
            // Each read parses the stored JSON again, so callers get a new array. Editing its
            // elements changes nothing stored until the array is assigned back. Empty stored text
            // reads as null, not as an empty array.
            get => string.IsNullOrEmpty(PersistConfiguration.ComponentConsent) ? null : JsonSerializer.Deserialize<ComponentConsent[]>(PersistConfiguration.ComponentConsent);
            set
            {
                // Null is written as empty text, which the getter turns back into null. An empty
                // array is written as "[]" and reads back as an empty array.
                if (value != null)
                {
                    PersistConfiguration.ComponentConsent = JsonSerializer.Serialize(value);
                }
                else
                {
                    PersistConfiguration.ComponentConsent = string.Empty;
                }
            }
        }

        public ComponentPostpone[] ComponentPostpone
        {
            // Uses the same JSON round trip and null handling as ComponentConsent.
            get => string.IsNullOrEmpty(PersistConfiguration.ComponentPostpone) ? null : JsonSerializer.Deserialize<ComponentPostpone[]>(PersistConfiguration.ComponentPostpone);
            set
            {
                if (value != null)
                {
                    PersistConfiguration.ComponentPostpone = JsonSerializer.Serialize(value);
                }
                else
                {
                    PersistConfiguration.ComponentPostpone = string.Empty;
                }
            }
        }

        public string[] ComponentIDs
        {
            get => PersistConfiguration.ComponentIDs;
            set => PersistConfiguration.ComponentIDs = value;
        }
    }
}
