using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AudioHelper;
using MiviTia.Controller;
using Xunit;

namespace Audio.Tests
{
    public class AudioHelperTests
    {
        static (int code, string output) Run(params string[] args)
        {
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { return ((int)main.Invoke(null, new object[] { args }), output.ToString()); }
            finally { Console.SetOut(console); Environment.ExitCode = 0; }
        }

        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void UnknownNameExitsTwoAndSaysSoInTheLog()
        {
            var folder = NewFolder();
            Assert.Equal(2, Run("Foo", folder).code);
            Assert.Contains("Invalid application name", File.ReadAllText(Directory.GetFiles(folder).Single()));
        }

        [Fact]
        public void BadLogFolderExitsTwo()
        {
            var (code, output) = Run("SytaNix", Path.Combine(NewFolder(), "missing"));
            Assert.Equal(2, code);
            Assert.Contains("Invalid log folder", output);
        }

        // Without the vendor shell library the plugin ends in its own error path: Error, exit 2.
        [Theory]
        [InlineData("", "DO")]
        [InlineData("SytaNix", "SytaNix")]
        public void PluginRunWithoutTheDriverExitsTwo(string name, string plugin)
        {
            var (code, output) = Run(name == "" ? new string[0] : new[] { name });
            Assert.Equal(2, code);
            Assert.Contains("Starting Waves instances for " + plugin, output);
            Assert.Contains("Error while loading Waves instance", output);
        }

        [Theory]
        [InlineData(AudioPluginResult.Success, 0)]
        [InlineData(AudioPluginResult.Failure, 1)]
        [InlineData(AudioPluginResult.Error, 2)]
        public void PluginResultMapsToExitCode(AudioPluginResult result, int code)
        {
            var map = typeof(Program).GetMethod("GetExitCode", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(code, map.Invoke(null, new object[] { result }));
        }

        // Each controller builds its shell communication, which loads the vendor library.
        [Theory]
        [InlineData("RalveZa")]
        [InlineData("NextGen")]
        [InlineData("NextGenDemo")]
        [InlineData("TaltaRel")]
        [InlineData("FenreVio")]
        [InlineData("HP")]
        public void FactoryBuildsNamedControllerUpToTheLibraryLoad(string name)
        {
            var ex = Assert.Throws<TargetInvocationException>(() => new ControllerFactory().Create(name, null));
            Assert.Contains("ShellCommunication.LoadDll", ex.GetBaseException().StackTrace);
        }

        /// <summary>A driver that takes every write and keeps the last value per parameter id.</summary>
        private sealed class RecordingController : IController
        {
            public System.Collections.Generic.Dictionary<uint, double> Written { get; } = new();
            public event ChangeNotificationCallback ValueChangeCallback { add { } remove { } }
            public event MeterNotificationCallback MeterChangeCallback { add { } remove { } }
            public bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "") => true;
            public bool Uninitialize() => true;
            public bool GetParameter(uint nParameter, out double pdValue) { pdValue = 0; return false; }
            public bool SetParameter(uint nParameter, double pdValue) { Written[nParameter] = pdValue; return true; }
            public bool GetChunk(uint nChunk, IntPtr pBuffer, ref ulong nSize) => false;
            public bool SetChunk(uint nChunk, IntPtr pBuffer, ulong nSize) => false;
            public bool RegisterMeters(System.Collections.Generic.List<object> listMeterValueType) => false;
            public Version GetMAVersion() => new Version(1, 0);
        }

        private sealed class DoPluginOnRecorder : AudioHelper.DO.AudioPlugin
        {
            public RecordingController Controller { get; } = new();
            protected override IController GetController() => Controller;
        }

        [Fact]
        public void DoTurnOffWritesTheNoiseRiderOff()
        {
            var plugin = new DoPluginOnRecorder();

            Assert.Equal(AudioPluginResult.Success, plugin.Start());

            Assert.Equal(0, plugin.Controller.Written[(uint)AudioHelper.DO.AudioFeatureType.AudioNoiseRider]);
            Assert.Equal(1, plugin.Controller.Written[(uint)AudioHelper.DO.AudioFeatureType.DoNotShowJackSenseDialog]);
        }

        [Fact]
        public void FactoryRejectsUnknownName()
        {
            var ex = Assert.Throws<Exception>(() => new ControllerFactory().Create("IXVEVO", null));
            Assert.Equal("IXVEVO is not supported controller", ex.Message);
        }
    }
}
