using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using LorveVan;


namespace RalveZa.Plugin.LorveVan
{
    /// <summary>
    /// Reads and writes XML-serialized config files, reporting failure by return value instead of
    /// exceptions.
    /// </summary>
    public static class ConfigurationFile
    {

        #region Helper: XML writer that always writes full end elements.
        /// <summary>
        /// Writes full end tags instead of self-closing tags and logs when closing an element fails.
        /// </summary>
        class FullEndXmlTextWriter : XmlTextWriter
        {
            public FullEndXmlTextWriter(Stream stream, Encoding encoding) : base(stream, encoding) { }

            /// <summary>
            /// Every element is closed with a full end tag, so empty elements are written as an
            /// open and a close tag rather than self-closing.
            /// </summary>
            public override void WriteEndElement()
            {
                try
                {
                    base.WriteFullEndElement();
                }
                catch
                {
                    _Logger.Error("Failed to close one element and pops the corresponding namespace scope.");
                    throw;
                }
            }
        }
        #endregion

        #region Members

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ConfigurationFile));
        private static readonly IPathValidator _PathValidator = new PathValidator();

        #endregion

        #region Methods

        /// <summary>
        /// Tries to read the config of type T from file 'filePath'. If it fails, config is set to the default value and false is returned.
        /// </summary>
        /// <typeparam name="T">the type of config. Must be serializable.</typeparam>
        /// <param name="config">Config object where the read file content will be stored in</param>
        public static bool ReadFromFile<T>(out T config, string filePath)

        {
            try
            {
                // The path is normalized and must already exist; otherwise config is set to
                // default and false is returned.
                if (!_PathValidator.ValidateExistedFilePath(filePath, out var standardFilePath, true))
                {
                    _Logger.Warn("ReadFromFile: File doesn't exist: " + filePath);
                    config = default;
                    return false;
                }
                var xs = new XmlSerializer(typeof(T));
                var settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Inline and referenced schemas are processed and warnings are reported, so
                // invalid files fail deserialization and land in the catch.
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                using (var reader = XmlReader.Create(standardFilePath, settings))
                {
                    config = (T)xs.Deserialize(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                _Logger.Error("ReadFromFile: Failed to read " + typeof(T).Name + " from file " + filePath, e);
                // Any read or parse error yields default(T), which is null for reference types.
                config = default;
                return false;
            }
        }

        /// <summary>
        /// Writes the config of type T to file 'filePath'
        /// </summary>
        /// <typeparam name="T">the type of config. Must be serializable.</typeparam>
        /// <param name="config">the config object that should be written to file</param>
        public static bool WriteToFile<T>(T config, string filePath)
        {
            try
            {
                var ns = new XmlSerializerNamespaces();
                // Registering an empty prefix for the empty namespace prevents the serializer from
                // adding its default xsi and xsd declarations.
                ns.Add(string.Empty, string.Empty);

                var serializer = new XmlSerializer(typeof(T));
                byte[] result;
                using (var stream = new MemoryStream())
                using (var writer = new FullEndXmlTextWriter(stream, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented })
                {
                    serializer.Serialize(writer, config, ns);
                    // Serialized fully into memory first, so a serialization error never leaves a
                    // partly written file.
                    result = stream.ToArray();
                }
                // Validated after serializing; a rejected path returns false without writing and
                // without logging.
                if (!_PathValidator.ValidatePath(filePath, out var standardPath, true))
                {
                    return false;
                }
                // Overwrites any existing file.
                File.WriteAllBytes(standardPath, result);
                return true;
            }
            catch (Exception e)
            {
                _Logger.Error("WriteToFile: Failed to write " + typeof(T).Name + " to file " + filePath, e);
                return false;
            }
        }

        #endregion
    }
}
