using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Plugin.Battery;
using Torritix.Enterprise.Client.Framework.Plugin.Battery.BmuDataProcessing;
using Xunit;

namespace RalveZaPower.Tests
{
    public class BatteryTests
    {
        /// <summary>
        /// A BMU dump as the BIOS gives it: "XX " per byte, a 33-byte header (bytes 3 and 4: revision 0, version 2),
        /// then packets of 29 data bytes and a 3-byte checksum; every data byte holds <paramref name="value"/>.
        /// </summary>
        private static string BmuDump(byte value)
        {
            var bytes = new List<byte>(new byte[33]) { [4] = 2 };
            for (int packet = 0; packet < 18; packet++)
            {
                bytes.AddRange(Enumerable.Repeat(value, 29));
                bytes.AddRange(new byte[3]);
            }

            return string.Join(" ", bytes.Select(b => b.ToString("X2"))) + " ";
        }

        [Fact]
        public void TableDiffsAreTheChangeSinceTheLastTablesAndTheVersionIsKept()
        {
            ApplicationData.Initialize(Directory.CreateTempSubdirectory().FullName);
            typeof(Battery).GetMethod("ConfigurePersistentSettingsFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Assert.True(BmuDataTransform.GetTableDiffs(BmuDump(0x01), Enumerable.Repeat(string.Empty, 8).ToList(), out List<string> first, out List<string> noDiffs));
            Assert.Null(noDiffs);
            Assert.Equal(8, first.Count);
            Assert.Equal("257,257,257,257", first[6]);

            Assert.True(BmuDataTransform.GetTableDiffs(BmuDump(0x02), first, out List<string> second, out List<string> diffs));
            Assert.Equal("514,514,514,514", second[6]);
            Assert.Equal("257,257,257,257", diffs[6]);
            Assert.All(diffs[2].Split(','), diff => Assert.Equal("257", diff));
            Assert.Equal("2", (string)PersistentSettings.Batman3Version);
        }

        [Fact]
        public void ACellLowerThanInTheLastTablesGivesNoWrappedDiff()
        {
            ApplicationData.Initialize(Directory.CreateTempSubdirectory().FullName);
            typeof(Battery).GetMethod("ConfigurePersistentSettingsFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Assert.True(BmuDataTransform.GetTableDiffs(BmuDump(0x02), Enumerable.Repeat(string.Empty, 8).ToList(), out List<string> first, out _));
            Assert.True(BmuDataTransform.GetTableDiffs(BmuDump(0x01), first, out _, out List<string> diffs));
            // The diffs are read back as unsigned numbers (the dynamic charge plugin's ML row).
            Assert.Equal("0,0,0,0", diffs[6]);
        }
    }
}
