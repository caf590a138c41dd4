/*
 * Answers four questions per alert from a rule file that is loaded once per process: whether to
 * show it, whether to broadcast it, which title override to use and which notification style to
 * apply. The file is validated against any schema it embeds or references and deserialized into
 * AlertConfig; a missing file or any failure leaves the configuration null. Every query takes the
 * lock and looks the alert up by its runtime class name, then by FriendlyName, then by Category
 * text; the first hit wins. A null configuration has its own default for each query, which can
 * differ from the result when no entry matches.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert
{
    internal class AlertConfiguration : IAlertConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AlertConfiguration));
        private static readonly string _configPath = Path.Combine(ApplicationData.InstallFolder, "Plugins", "BiosAlert", "BiosAlert.xml");
        /// <summary>
        /// Static initializers run in textual order, so Logger and _configPath must stay above this
        /// line because LoadConfig uses both.
        /// </summary>
        private static AlertConfig _config = LoadConfig();
        /// <summary>
        /// Serializes the queries on this instance, including the first access that builds each
        /// cached dictionary.
        /// </summary>
        private readonly object _object = new object();

        private static AlertConfig LoadConfig()
        {
            try
            {
                if (File.Exists(_configPath))
                {
                    return DeserializeConfigurationFromFile(_configPath);
                }
            }
            catch (Exception e)
            {
                // Any read, validation or deserialization error is logged and then treated the
                // same as a missing file.
                Logger.Error("Failed to read the biosalert config file. path=" + _configPath, e);
                return null;
            }

            Logger.Info("There is no default biosalert config file");
            return null;
        }

        private static AlertConfig DeserializeConfigurationFromFile(string configPath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AlertConfig));

            XmlReaderSettings setting = new XmlReaderSettings();
            // Validation errors against an inline or referenced schema throw out of Deserialize
            // and are caught in LoadConfig.
            setting.ValidationType = ValidationType.Schema;
            setting.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
            setting.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
            setting.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;

            using (XmlReader reader = XmlReader.Create(configPath, setting))
            {
                return (AlertConfig) serializer.Deserialize(reader);
            }
        }

        public bool IsAlertEnabled(MessageBase alert)
        {
            lock(_object)
            {
                if (_config == null)
                {
                    // Without a rule file every alert is shown. A loaded file that has no matching
                    // entry hides the alert through the final false.
                    return true;
                }

                // Example: an alert whose class name has a type entry with Enable false stays
                // hidden even if its friendly-name entry says true, because the type lookup runs
                // first.
                if (_config.TypeDictionary.TryGetValue(alert.GetType().Name, out var type))
                {
                    return type.Enable;
                }

                if (_config.MessageDictionary.TryGetValue(alert.FriendlyName, out var message))
                {
                    return message.Enable;
                }

                if (_config.CategoryDictionary.TryGetValue(alert.Category.ToString(), out var category))
                {
                    return category.Enable;
                }

                return false;
            }
        }

        public bool ShouldBroadcastAlert(MessageBase alert)
        {
            lock (_object)
            {
                if (_config == null)
                {
                    return false;
                }

                if (_config.TypeDictionary.TryGetValue(alert.GetType().Name, out var type))
                {
                    return type.Broadcast;
                }

                if (_config.MessageDictionary.TryGetValue(alert.FriendlyName, out var message))
                {
                    return message.Broadcast;
                }

                if (_config.CategoryDictionary.TryGetValue(alert.Category.ToString(), out var category))
                {
                    return category.Broadcast;
                }
            }

            return false;
        }

        public string GetStringOverride(MessageBase alert, CultureInfo culture = null)
        {
            lock (_object)
            {
                if (_config != null && _config.MessageDictionary.TryGetValue(alert.FriendlyName, out var message))
                {
                    // Only friendly-name entries supply an override. OverrideTitle is null when
                    // the entry lacks that element, and the caller treats null and empty alike.
                    return message.OverrideTitle;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public NotificationType GetNotificationType(MessageBase alert)
        {
            lock (_object)
            {
                if (_config == null)
                {
                    // Default is returned both when there is no rule file and when no entry
                    // matches.
                    return NotificationType.Default;
                }

                if (_config.TypeDictionary.TryGetValue(alert.GetType().Name, out var type))
                {
                    return type.NotificationType;
                }

                if (_config.MessageDictionary.TryGetValue(alert.FriendlyName, out var message))
                {
                    return message.NotificationType;
                }

                if (_config.CategoryDictionary.TryGetValue(alert.Category.ToString(), out var category))
                {
                    return category.NotificationType;
                }
            }

            return NotificationType.Default;
        }
    }
}
