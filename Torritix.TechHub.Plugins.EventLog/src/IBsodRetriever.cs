using System.Collections.Generic;
using System.IO;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>The crash dump settings, the small dump files and the BSOD data a dump holds.</summary>
public interface IBsodRetriever
{
    string GetKernelModeMemoryDumpSetting();

    List<FileInfo> GetSmallMemoryDumpFiles();

    BsodEvent GetBsodDataFromDump(string dumpFilePath, Timestamp bugCheckTime);
}
