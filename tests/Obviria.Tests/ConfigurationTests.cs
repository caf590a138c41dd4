using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Xunit;

namespace Obviria.Tests
{
    internal sealed class TestSettings : Config<TestSettings>
    {
        public static ConfigValue<int> Count
        {
            get { return Get(7, nameof(Count)); }
            set { Set(value, nameof(Count)); }
        }
    }

    internal sealed class OffsetSettings : Config<OffsetSettings>
    {
        public static ConfigValue<System.TimeSpan> Offset
        {
            get { return Get(System.TimeSpan.Zero, nameof(Offset)); }
            set { Set(value, nameof(Offset)); }
        }
    }

    // A handler keeps the selector it was made with, so this class has its own.
    internal sealed class EmptySettings : Config<EmptySettings>
    {
        public static ConfigValue<int> Count
        {
            get { return Get(7, nameof(Count)); }
            set { Set(value, nameof(Count)); }
        }
    }

    internal sealed class TreeSettings : Config<TreeSettings>
    {
        public static ConfigValue<int> Top
        {
            get { return Get(1, nameof(Top)); }
            set { Set(value, nameof(Top)); }
        }

        internal sealed class Inner : Config<Inner>
        {
            public static ConfigValue<int> Depth
            {
                get { return Get(2, nameof(Depth)); }
                set { Set(value, nameof(Depth)); }
            }
        }
    }

    public class ConfigurationTests
    {
        private static void Configure(string file)
            => ConfigManager.Configure(typeof(TestSettings), new FirstReadLastWriteSelector(new XmlFileStorage(file)), true);

        [Fact]
        public void XmlFileStorageKeepsValueAcrossReload()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Configuration.cfg");
            Configure(file);
            Assert.Equal(7, (int)TestSettings.Count);

            TestSettings.Count = 42;
            ConfigManager.Flush(typeof(TestSettings));
            // Flush starts the delayed save at once; it runs on a timer thread.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(file), 5000));

            Configure(file);
            Assert.Equal(42, (int)TestSettings.Count);
        }

        [Fact]
        public void EmptySelectorReturnsTheDefaultAndDropsWrites()
        {
            ConfigManager.Configure(typeof(EmptySettings), new EmptySelector(), true);
            EmptySettings.Count = 42;
            Assert.Equal(7, (int)EmptySettings.Count);
        }

        [Fact]
        public void XmlFileStorageKeepsTheSignOfANegativeTimeSpan()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Configuration.cfg");
            ConfigManager.Configure(typeof(OffsetSettings), new FirstReadLastWriteSelector(new XmlFileStorage(file)), true);
            OffsetSettings.Offset = System.TimeSpan.FromMinutes(-90);
            ConfigManager.Flush(typeof(OffsetSettings));
            Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(file), 5000));

            ConfigManager.Configure(typeof(OffsetSettings), new FirstReadLastWriteSelector(new XmlFileStorage(file)), true);
            Assert.Equal(System.TimeSpan.FromMinutes(-90), (System.TimeSpan)OffsetSettings.Offset);
        }

        [Fact]
        public void NonRecursiveImportSkipsTheNestedScopesOfARecursiveExport()
        {
            ConfigManager.Configure(typeof(TreeSettings), new FirstReadLastWriteSelector(new InMemoryStorage()), true);
            TreeSettings.Top = 5;
            TreeSettings.Inner.Depth = 6;
            var stream = new MemoryStream();
            var exporter = new XmlExporter(stream, leaveOpen: true);
            ConfigManager.Export(typeof(TreeSettings), exporter, recursively: true);
            exporter.Dispose();

            TreeSettings.Top = 1;
            TreeSettings.Inner.Depth = 2;
            stream.Position = 0;
            var importer = new XmlImporter(stream);
            ConfigManager.Import(typeof(TreeSettings), importer, recursively: false);
            importer.Dispose();

            Assert.Equal(5, (int)TreeSettings.Top);
            Assert.Equal(2, (int)TreeSettings.Inner.Depth);
        }
    }
}
