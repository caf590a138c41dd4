/*
 * Turns Windows crash dump files into BsodEvent records. GetBsodDataFromDump loads dbgeng.dll at
 * run time, opens the dump and runs debugger commands whose text output collects in the static
 * _debugData string through FileOut. ParseBsodDumpData then pulls the faulting driver's service
 * name, the stack frames, the bug check code and its four arguments from that text. The service
 * name is resolved to a driver file, first through its Services registry key and then through the
 * PSAPI list of loaded drivers; the file is hashed and read for a name and version, with SetupAPI
 * device properties preferred. _debugData and the static DebuggerEngineImportedMethods fields are
 * process-wide, so dump parsing sessions must not overlap. Other helpers read the CrashControl
 * registry key to list small memory dump files and to describe the configured kernel-mode dump
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.PInvoke;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.DebuggerEngine.Helper;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;

namespace Torritix.TechHub.Plugins;

/// <summary>
///   BsodRetriever
///   Collects the metadata for Blue Screens of Death (BSODs)
/// </summary>
public class BsodRetriever : DebugExProperty, IBsodRetriever
{
    // Used for converting bug check code to integer
    private const int ErrorCodeParseLength = 8;
    /// <summary>
    /// Radix passed to Convert.ToUInt32 and Convert.ToUInt64 for the "0x"-prefixed bug check code
    /// and arguments cut out of the debugger text.
    /// </summary>
    private const int HexConverterBase = 16;

    // Debugger engine
    private const string DbgEngDll = "dbgeng.dll";

    // Driver
    private const string ImagePath = "ImagePath";

    /// <summary>
    /// A service's ImagePath value must contain .sys somewhere (case-insensitive) before it is
    /// treated as a driver file.
    /// </summary>
    private const string SysFilenameExtension = ".sys";
    /// <summary>
    /// Searched case-insensitively in a driver path; the text from the next backslash onward is
    /// appended to the windir directory.
    /// </summary>
    private const string SystemRoot = "SystemRoot";
    /// <summary>
    /// Environment variable that supplies the Windows directory for both SystemRoot-based and
    /// System32\Drivers-relative paths.
    /// </summary>
    private const string WinDir = "windir";
    private const string System32 = "System32";
    /// <summary>
    /// Accepted only at the very start of an ImagePath value, where windir is joined in front of
    /// the whole value.
    /// </summary>
    private const string System32Drivers = @"System32\Drivers";

    // Registry
    private const string CrashControlRegKey = @"HKLM\SYSTEM\CurrentControlSet\Control\CrashControl";

    /// <summary>
    /// Registry DWORD that GetKernelModeMemoryDumpSetting maps to a description; 0, 1, 2, 3 and 7
    /// are mapped, and any other value gives Unknown.
    /// </summary>
    private const string CrashDumpEnabled = "CrashDumpEnabled";
    /// <summary>
    /// Read only when CrashDumpEnabled is 1; a DWORD of 1 here reports an active dump rather than a
    /// complete one.
    /// </summary>
    private const string FilterPages = "FilterPages";
    /// <summary>
    /// String value naming the folder that GetSmallMemoryDumpFiles searches for *.dmp files.
    /// </summary>
    private const string MinidumpDir = "MinidumpDir";
    private const string DumpFile = "DumpFile";

    // Dumpster
    private const string DumpFileWildcardExtension = "*.dmp";
    /// <summary>
    /// Folder beside this assembly that GetBsodDataFromDump deletes recursively after the debugger
    /// commands run, unless it is a link.
    /// </summary>
    private const string DefaultSymbolLocalCacheDirName = "sym";

    // https://en.wikipedia.org/wiki/Blue_screen_of_death
    private static string _debugData;

    // Logging
    private readonly IDtpLog Log;

    /// <summary>
    ///   constructor
    /// </summary>
    public BsodRetriever(IDtpLog log) : base(log) => Log = log;

    /// <summary>
    ///   Find start of stack trace.
    ///   The position has to be after the "Call Site" and "RetAddr" in the second line of the stack trace
    /// </summary>
    private long GetStackTracePosition(StreamReader streamReader)
    {
        // Returns the number of characters consumed up to and including the line that ends the
        // search, counting one extra character per line for its terminator, so the caller can seek
        // back there; -1 means a null reader or no header found.
        if (streamReader == null) return -1;

        try
        {
            // Running offset. For example, the lines "abc" and "Child-SP RetAddr Call Site" give 4
            // + 27 = 31, the offset of the first frame line.
            long lineCount = 0;

            string line;
            do
            {
                line = streamReader.ReadOneLine();
                // Reaching the end of the text without a header gives -1, which the caller turns
                // into a scan from offset 0.
                if (line == null) return -1;

                lineCount += line.Length + 1;
                // The loop stops after whichever line comes first: the frame header holding both
                // RetAddr and Call Site, or the STACK_TEXT: line tested by the while condition.
                if (line.Contains("RetAddr") && line.Contains("Call Site")) break;
            } while (!line.Contains("STACK_TEXT:"));

            return lineCount;
        }
        catch (Exception ex)
        {
            Log.Error("GetStackTracePosition: Unable to find the stack trace").Debug(ex);
        }

        return -1;
    }

    /// <summary>
    ///   Parse the specified memory content (the crash dump output from debugger).
    /// </summary>
    /// <remarks>
    ///   The parser is tightly connected to the output format of the Debugger.
    /// </remarks>
    public BsodEvent ParseBsodDumpData(string bsodData)
    {
        // Null or empty text gives null rather than an empty event, and GetBsodDataFromDump treats
        // that as failure.
        if (string.IsNullOrEmpty(bsodData))
        {
            Log.Error("ParseBsodDumpData: No bsod data");
            return null;
        }

        var bsodEvent = new BsodEvent();

        // The text is UTF-8 encoded into memory so that one reader can be rewound to the stack
        // offset for each of the three passes below.
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(bsodData));
        using var streamReader = new StreamReader(stream);
        var stackTracePosition = GetStackTracePosition(streamReader);
        if (stackTracePosition == -1)
        {
            Log.Error("ParseBsodDumpData: Unable to find the stack trace");
            // Falling back to 0 makes all three passes scan the whole text from its start.
            stackTracePosition = 0;
        }

        // The first stack frame after the call to KeBugCheckEx has the faulty module driver name and range address
        try
        {
            // Rewind back to the last part which contains the Stack Trace
            streamReader.Seek(stackTracePosition, SeekOrigin.Begin);
            string data;
            // Lines naming nt or KeBugCheckEx are skipped, so the first other line that has a
            // module+offset symbol after its last ": " supplies the driver name.
            while ((data = streamReader.ReadOneLine()) != null)
                if (!data.Contains("nt!")
                    && !data.Contains("nt+")
                    && !data.Contains("KeBugCheckEx"))
                {
                    // For a line ending ": mydrv!Func+0x1a" or ": mydrv+0x1a", the name starts two
                    // characters after the last ": " and ends at the first '!' or else at the last
                    // '+', giving "mydrv" in both cases.
                    var index = data.LastIndexOf(": ");
                    if (index != -1)
                    {
                        var hyphenIndex = data.LastIndexOf('+');
                        if (hyphenIndex != -1)
                        {
                            index += 2;
                            // The '+' must lie after the symbol start, so a '+' found only in
                            // earlier columns produces no name.
                            if (hyphenIndex > index)
                            {
                                var exclamationIndex = data.IndexOf('!');
                                var endIndex = exclamationIndex != -1 ? exclamationIndex : hyphenIndex;
                                // Only the first qualifying frame is kept. The name later serves
                                // as the service name for the registry lookup, the PSAPI base-name
                                // match and the SetupAPI search.
                                bsodEvent.BugCheckTopDriverServiceName = data[index..endIndex];
                                break;
                            }
                        }
                    }
                }
        }
        catch (Exception ex)
        {
            Log.Error("ParseBsodDumpData: Failed to parse stack frames for faulty module driver").Debug(ex);
        }

        // Collect all stack frames
        try
        {
            streamReader.Seek(stackTracePosition, SeekOrigin.Begin);
            string data;
            while ((data = streamReader.ReadOneLine()) != null)
            {
                // The stack section ends at the first line mentioning Bugcheck code or Arguments,
                // which the .bugcheck output places after kb's frames.
                if (data.Contains("Bugcheck code ") || data.Contains("Arguments ")) break;

                // Each remaining line adds its text after the last ": ", such as the call-site
                // symbol; lines without ": ", or ending with it, add nothing.
                var index = data.LastIndexOf(": ");
                if (index != -1)
                {
                    index += 2;
                    if (index < data.Length)
                    {
                        var parsedLine = data[index..];
                        bsodEvent.BugCheckStack.Add(parsedLine);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("ParseBsodDumpData: Failed to parse stack frames").Debug(ex);
        }

        // The second part is the Bug Check Code
        // For example: Bugcheck code 0000003B
        try
        {
            streamReader.Seek(stackTracePosition, SeekOrigin.Begin);
            string data;
            while ((data = streamReader.ReadOneLine()) != null)
            {
                // For example, "Bugcheck code 0000003B" gives index 14, stopCode "0x0000003B",
                // BugCheckCode 59 and BugCheckString "0x0000003B"; continue skips the Arguments
                // test for that line.
                var index = data.IndexOf("Bugcheck code ");
                if (index != -1)
                {
                    index += 14;
                    // An empty remainder yields "0x", which Convert rejects; the exception lands
                    // in the catch below, and fields already set are kept.
                    if (index <= data.Length)
                    {
                        var stopCode = "0x" + data[index..];

                        bsodEvent.BugCheckCode = Convert.ToUInt32(stopCode, HexConverterBase);
                        bsodEvent.BugCheckString = stopCode;
                        bsodEvent.BugCheckDescription =
                            EventLog.Common.BugCheckCodes.GetErrorString(bsodEvent.BugCheckCode.Value);
                        continue;
                    }
                }

                // Arguments + 1 for error code
                var argumentsIndex = data.IndexOf("Arguments ");
                // The arguments are four space-separated 64-bit values with their backticks
                // stripped, so "00000000`c0000005" becomes 0x00000000c0000005; they are appended
                // to give "0x0000003B (p1, p2, p3, p4)".
                if (argumentsIndex != -1)
                {
                    argumentsIndex += 10;
                    if (argumentsIndex <= data.Length)
                    {
                        var args = data[argumentsIndex..]; // Bug Check Arguments
                        if (args != null)
                        {
                            var argsArray = args.Split(' ');
                            // A line that splits into any other count, such as one with double
                            // spaces, is ignored and the scan goes on.
                            if (argsArray != null && argsArray.Length == 4)
                            {
                                var param1 = "0x" + argsArray[0].Replace("`", string.Empty);
                                bsodEvent.BugCheckParam1 = Convert.ToUInt64(param1, HexConverterBase);
                                bsodEvent.BugCheckString += " (" + param1 + ", ";

                                var param2 = "0x" + argsArray[1].Replace("`", string.Empty);
                                bsodEvent.BugCheckParam2 = Convert.ToUInt64(param2, HexConverterBase);
                                bsodEvent.BugCheckString += param2 + ", ";

                                var param3 = "0x" + argsArray[2].Replace("`", string.Empty);
                                bsodEvent.BugCheckParam3 = Convert.ToUInt64(param3, HexConverterBase);
                                bsodEvent.BugCheckString += param3 + ", ";

                                var param4 = "0x" + argsArray[3].Replace("`", string.Empty);
                                bsodEvent.BugCheckParam4 = Convert.ToUInt64(param4, HexConverterBase);
                                bsodEvent.BugCheckString += param4 + ")";

                                // Returns at the first complete Arguments line, so any later
                                // Bugcheck code line is not read; if no such line exists, the loop
                                // runs to the end and the event keeps whatever was set.
                                return bsodEvent;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("ParseBsodDumpData: Failed to parse Bug Check Code info").Debug(ex);
        }

        return bsodEvent;
    }

    /// <summary>
    ///   Expand system root path from a raw driver image path in registry data
    /// </summary>
    /// <param name="driverPath">Registry data value of ImagePath that contains %SystemRoot% string</param>
    private string ExpandSystemRootPath(string driverPath)
    {
        // For example, "\SystemRoot\System32\drivers\mydrv.sys" or
        // "%SystemRoot%\System32\drivers\mydrv.sys" keeps "\System32\drivers\mydrv.sys" and joins
        // it to a windir of C:\Windows, giving C:\Windows\System32\drivers\mydrv.sys.
        try
        {
            var systemRootIndex = driverPath.IndexOf(SystemRoot, StringComparison.OrdinalIgnoreCase);
            if (systemRootIndex >= 0)
            {
                var backslashIndex = driverPath.IndexOf('\\', systemRootIndex + SystemRoot.Length);
                if (backslashIndex > systemRootIndex)
                {
                    var windir = Environment.GetEnvironmentVariable(WinDir);
                    return Path.Join(windir, driverPath[backslashIndex..]);
                }
            }

            // Reached when SystemRoot is absent or has no backslash after it; the error is logged
            // even when the caller then succeeds with another path form.
            Log.Error($"ExpandSystemRootPath: Failed to expand {SystemRoot} path: {driverPath}");
        }
        catch (Exception ex)
        {
            Log.Error($"ExpandSystemRootPath: An exception occurred expanding {SystemRoot} path: {driverPath}")
                .Debug(ex);
        }

        // Null signals failure, including for a null driverPath, whose exception is caught above.
        return null;
    }

    /// <summary>
    ///   Expand system root path from a raw driver image path in registry data
    /// </summary>
    /// <param name="driverPath">Registry data value of ImagePath that contains "System32\Drivers" string at its beginning</param>
    private string JoinSystemRootSystem32DriversPath(string driverPath)
    {
        try
        {
            // Matches only at index 0, so "System32\Drivers\mydrv.sys" becomes
            // windir\System32\Drivers\mydrv.sys, while a leading backslash or drive letter fails
            // the check.
            if (driverPath.IndexOf(System32Drivers, StringComparison.OrdinalIgnoreCase) == 0)
            {
                var windir = Environment.GetEnvironmentVariable(WinDir);
                return Path.Join(windir, driverPath);
            }

            Log.Error($"JoinSystemRootSystem32DriversPath: Failed to expand {System32Drivers} path: {driverPath}");
        }
        catch (Exception ex)
        {
            Log.Error(
                    $"JoinSystemRootSystem32DriversPath: An exception occurred expanding {System32Drivers} path: {driverPath}")
                .Debug(ex);
        }

        return null;
    }

    /// <summary>
    ///   Get driver's image path from registry
    /// </summary>
    private string GetDriverImagePathFromRegistry(string deviceService)
    {
        try
        {
            const string registryRootPath = "HKLM\\SYSTEM\\CurrentControlSet\\Services\\";
            // The service name comes from the parsed stack frame; for example, "mydrv" opens
            // HKLM\SYSTEM\CurrentControlSet\Services\mydrv.
            var registryKeyText = registryRootPath + deviceService;
            using var registryKey = RegistryHelper.OpenRegistryKeyFromFullName(registryKeyText);
            if (registryKey == null)
            {
                Log.Error("GetDriverImagePathFromRegistry: registry key '" + registryKeyText + "' is not present");
                return null;
            }

            var data = registryKey.GetValue(ImagePath)?.ToString();
            if (string.IsNullOrEmpty(data))
            {
                Log.Error(
                    $"GetDriverImagePathFromRegistry: registry key '{registryKeyText}', value '{ImagePath}' is empty or not present");
                return null;
            }

            // Uses Contains rather than EndsWith, so .sys anywhere in the value passes.
            if (!data.Contains(SysFilenameExtension, StringComparison.OrdinalIgnoreCase))
            {
                Log.Error(
                    $"GetDriverImagePathFromRegistry: registry key {registryKeyText}, value '{ImagePath}', data {data} is not a driver file (.sys)");
                return null;
            }

            // Parse for %SystemRoot%\
            var path = ExpandSystemRootPath(data);
            // The SystemRoot form is tried first, so a System32\Drivers value reaches the second
            // attempt only after ExpandSystemRootPath has logged its own failure.
            if (!string.IsNullOrEmpty(path)) return path;

            // Parse for System32\Drivers
            path = JoinSystemRootSystem32DriversPath(data);
            if (!string.IsNullOrEmpty(path)) return path;

            // Any other form, such as a full drive path, is reported as unsupported and gives
            // null, which sends GetBsodDataFromDump to the PSAPI search.
            Log.Error(
                $"GetDriverImagePathFromRegistry: registry key {registryKeyText}, value '{ImagePath}', data {data} is unsupported");
        }
        catch (Exception ex)
        {
            Log.Error("GetDriverImagePathFromRegistry: An exception occurred getting driver image path from registry")
                .Debug(ex);
        }

        return null;
    }

    /// <summary>
    ///   Get required size in bytes of array to retrieve load address of device drivers for the current process.
    /// </summary>
    private uint GetLoadAddressesSizeBytesNeeded()
    {
        var neededLoadAddressesArraySizeBytes = 0U;
        // Called with a null array and zero size, this call only reports how many bytes a full
        // list of driver load addresses needs.
        if (!Kernel32.K32EnumDeviceDrivers(null, 0, out neededLoadAddressesArraySizeBytes))
        {
            var err = Marshal.GetLastPInvokeError();
            Log.Error(
                $"GetLoadAddressesSizeBytesNeeded: EnumDeviceDrivers failed to get required size bytes of load addresses for device drivers err={err}");
            return 0;
        }

        // Callers treat 0 as failure, so an API error and an empty result look the same to them.
        if (neededLoadAddressesArraySizeBytes == 0)
        {
            Log.Error(
                "GetLoadAddressesSizeBytesNeeded: EnumDeviceDrivers retrieved nothing for device driver");
            return 0;
        }

        return neededLoadAddressesArraySizeBytes;
    }

    /// <summary>
    ///   Compare device driver base name with service name
    /// </summary>
    /// <remarks>
    ///   Device driver base name is device driver filename without file extension such as ".sys"
    ///   Service name is the registry key under HKLM\SYSTEM\CurrentControlSet\Services
    /// </remarks>
    private bool DeviceDriverBaseNameEqualToServiceName(nint deviceDriverAddress, string deviceServiceName)
    {
        try
        {
            // Buffer of 1024 characters; its Capacity is passed as the size limit.
            var deviceDriverBaseName = new StringBuilder(1024);
            var totalBytesCopied = Kernel32.K32GetDeviceDriverBaseName(deviceDriverAddress, deviceDriverBaseName,
                (uint)deviceDriverBaseName.Capacity);
            // Success needs a nonzero count equal to the length now held in the builder and a
            // non-empty name; otherwise the last Win32 error is logged and the address counts as
            // not matching.
            if (totalBytesCopied == 0 || totalBytesCopied != deviceDriverBaseName.Length ||
                string.IsNullOrEmpty(deviceDriverBaseName.ToString()))
            {
                var err = Marshal.GetLastPInvokeError();
                Log.Error(
                    $"DeviceDriverBaseNameEqualToServiceName: GetDeviceDriverBaseName returned {totalBytesCopied} != {deviceDriverBaseName.Length} or null empty device driver base name err={err}");
                return false;
            }

            // For example, base name "mydrv.sys" reduces to "mydrv", which matches service name
            // "MyDrv" because the comparison ignores case.
            var driverBaseFilename = Path.GetFileNameWithoutExtension(deviceDriverBaseName.ToString());
            if (string.IsNullOrEmpty(driverBaseFilename))
            {
                Log.Error(
                    $"DeviceDriverBaseNameEqualToServiceName: Path.GetFileNameWithoutExtension({deviceDriverBaseName}) failed");
                return false;
            }

            if (string.Equals(driverBaseFilename, deviceServiceName, StringComparison.OrdinalIgnoreCase)) return true;
        }
        catch (Exception ex)
        {
            Log.Error(
                    "DeviceDriverBaseNameEqualToServiceName: An exception occurred comparing driver base name title with " +
                    deviceServiceName)
                .Debug(ex);
        }

        return false;
    }

    /// <summary>
    ///   Convert device driver filename from path with leading \root
    /// </summary>
    private string DeviceDriverFileNameToFullPath(nint deviceDriverAddress)
    {
        try
        {
            var deviceDriverFilename = new StringBuilder(1024);
            var totalBytesCopied = Kernel32.K32GetDeviceDriverFileName(deviceDriverAddress, deviceDriverFilename,
                (uint)deviceDriverFilename.Capacity);
            if (totalBytesCopied == 0 || totalBytesCopied != deviceDriverFilename.Length ||
                string.IsNullOrEmpty(deviceDriverFilename.ToString()))
            {
                var err = Marshal.GetLastPInvokeError();
                Log.Error(
                    $"DeviceDriverFileNameToFullPath: K32GetDeviceDriverFileName returned {totalBytesCopied} != {deviceDriverFilename.Length} or null empty device driver filename err={err}");
                return null;
            }

            // The reported file name goes through ExpandSystemRootPath, so only a name containing
            // SystemRoot followed by a backslash resolves; any other form returns null.
            var expandedPath = ExpandSystemRootPath(deviceDriverFilename.ToString());
            if (string.IsNullOrEmpty(expandedPath))
            {
                Log.Error($"DeviceDriverFileNameToFullPath: ExpandSystemRootPath({deviceDriverFilename}) failed");
                return null;
            }

            return expandedPath;
        }
        catch (Exception ex)
        {
            Log.Error("DeviceDriverFileNameToFullPath: An exception occurred getting driver file full path")
                .Debug(ex);
        }

        return null;
    }

    /// <summary>
    ///   Get device driver's file full path.
    /// </summary>
    private string GetDeviceDriverFileFullPathByPsapi(string deviceServiceName)
    {
        try
        {
            var neededLoadAddressesArraySizeBytes = GetLoadAddressesSizeBytesNeeded();
            if (neededLoadAddressesArraySizeBytes == 0)
            {
                Log.Error(
                    "GetDeviceDriverFileFullPathByPsapi: EnumDeviceDrivers retrieved nothing for device driver");
                return null;
            }

            // Converts bytes to entries: for example, 1600 bytes with an 8-byte nint gives 200
            // addresses.
            var neededLoadAddresses = neededLoadAddressesArraySizeBytes / nint.Size;

            var deviceDriverAddresses = new nint[neededLoadAddresses];
            // The second call fills the array and overwrites the byte count with the value it
            // reports; a 0 there is treated as no drivers.
            if (!Kernel32.K32EnumDeviceDrivers(deviceDriverAddresses, neededLoadAddressesArraySizeBytes,
                    out neededLoadAddressesArraySizeBytes))
            {
                var err = Marshal.GetLastPInvokeError();
                Log.Error(
                    $"GetDeviceDriverFileFullPathByPsapi: EnumDeviceDrivers failed to retrieve load addresses for device drivers err={err}");
                return null;
            }

            if (neededLoadAddressesArraySizeBytes == 0)
            {
                Log.Error(
                    $"GetDeviceDriverFileFullPathByPsapi: EnumDeviceDrivers retrieved nothing for {neededLoadAddresses} device drivers");
                return null;
            }

            // Search for device driver file with the specified device service name
            foreach (var deviceDriverAddress in deviceDriverAddresses)
            {
                // Addresses are checked in enumeration order. The first driver whose base name
                // matches and whose path resolves wins, and a match with an unresolvable path lets
                // the search continue.
                if (DeviceDriverBaseNameEqualToServiceName(deviceDriverAddress, deviceServiceName))
                {
                    var path = DeviceDriverFileNameToFullPath(deviceDriverAddress);
                    if (!string.IsNullOrEmpty(path)) return path;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(
                    "GetDeviceDriverFileFullPathByPsapi: An exception occurred getting driver file path of " +
                    deviceServiceName + " by PSAPI")
                .Debug(ex);
        }

        // Reached both when the loop finds nothing and after a caught exception, so both cases log
        // not found.
        Log.Error(
            "GetDeviceDriverFileFullPathByPsapi: driver file full path of " + deviceServiceName + " not found");
        return null;
    }

    /// <summary>
    ///   Get the address of DbgEng.dll DebugCreate function
    /// </summary>
    private Tuple<DebuggerEngineImportedMethods.DebugCreate, nint> GetDebugCreateDelegate()
    {
        // The delegate for accessing DebugCreate exported function
        var result = Tuple.Create<DebuggerEngineImportedMethods.DebugCreate, nint>(null, 0);
        var moduleHandle = nint.Zero;

        try
        {
            // Prefers a dbgeng.dll in this assembly's folder. When one is present, it is
            // signature-checked and loaded with LOAD_WITH_ALTERED_SEARCH_PATH, so Windows resolves
            // its dependencies from that folder first.
            var dbgEngDllPath = Path.Join(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DbgEngDll);

            var loadLibraryFlags = PInvoke.LoadLibraryFlags.LOAD_WITH_ALTERED_SEARCH_PATH;

            if (File.Exists(dbgEngDllPath))
            {
                // If the validation throws, the catch below returns the empty tuple and the DLL is
                // not loaded.
                SignatureValidator.ValidateAnySignature(dbgEngDllPath);
            }
            else
            {
                Log.Error($"GetDebugCreateDelegate: {dbgEngDllPath} not found");
                // The fallback loads the bare name with the System32-only search flag, so no other
                // folder supplies the DLL.
                dbgEngDllPath = DbgEngDll;
                // Delegate back to system32 directory
                loadLibraryFlags = PInvoke.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_SYSTEM32;
            }

            moduleHandle = Kernel32.LoadLibraryEx(dbgEngDllPath,
                nint.Zero,
                (uint)loadLibraryFlags
            );
            if (moduleHandle == nint.Zero)
            {
                var err = Marshal.GetLastPInvokeError();
                Log.Error($"GetDebugCreateDelegate: Loading {dbgEngDllPath} failed err={err}");
                return result;
            }

            // The export is looked up by the delegate's name and wrapped in the managed
            // DebugCreate signature. The delegate works only while the module stays loaded, which
            // is why the caller frees the handle last.
            var functionPointer = Kernel32.GetProcAddress(moduleHandle, nameof(DebuggerEngineImportedMethods.DebugCreate));
            if (functionPointer == nint.Zero)
            {
                var err = Marshal.GetLastPInvokeError();
                Log.Error($"GetDebugCreateDelegate: GetProcAddress {dbgEngDllPath} failed err={err}");
                return result;
            }

            return Tuple.Create(
                Marshal.GetDelegateForFunctionPointer<DebuggerEngineImportedMethods.DebugCreate>(
                    functionPointer), moduleHandle);
        }
        catch (Exception e)
        {
            Log.Error("GetDebugCreateDelegate: An exception occurred").Debug(e);
            return result;
        }
    }

    /// <summary>
    ///   Compute the SHA-256 hash for the specified data
    /// </summary>
    public static byte[] GetHashSha256(string filename)
    {
        using FileStream stream = File.OpenRead(filename);
        using SHA256 sha = SHA256.Create();
        // The file is streamed into the hash, so it need not fit in memory; open and read errors
        // reach the caller. The result is 32 bytes.
        return sha.ComputeHash(stream);
    }

    /// <summary>
    ///   Parse the specific dump file
    /// </summary>
    public BsodEvent GetBsodDataFromDump(string dumpFilePath) => GetBsodDataFromDump(dumpFilePath, null);

    /// <summary>
    ///   Parse the specific dump file with the specified bug check time
    /// </summary>
    public BsodEvent GetBsodDataFromDump(string dumpFilePath, Timestamp bugCheckTime)
    {
        // Interface identifier passed by reference to DebugCreate; the returned object is then
        // cast to both IDebugClient and IDebugControl.
        var debugDocument = new Guid("27fe5639-8407-4f47-8364-ee118fb08ac8");

        // We need to manually load dbgeng.dll.
        // In this way we avoid any failure if the DLL does not exist ( i.e., if the Windows SDK is not installed )
        var (debugCreate, moduleHandle) = GetDebugCreateDelegate();
        // Runs at method exit on every return path, including the early return below, and frees
        // whatever handle GetDebugCreateDelegate returned.
        using var unloadModuleDisposable = new Disposable(() => { Kernel32.FreeLibrary(moduleHandle); });

        if (debugCreate == null)
        {
            Log.Error("GetBsodDataFromDump: null DebugCreate delegate");
            return null;
        }

        debugCreate.Invoke(ref debugDocument, out var face);
        // Declared after the FreeLibrary disposal, so the debugger objects are released before the
        // library is unloaded.
        using var releaseDebuggerDisposable = new Disposable(() =>
        {
            DebuggerEngineImportedMethods.DebuggerClient = null;
            DebuggerEngineImportedMethods.DebuggerControl = null;
            DebuggerEngineImportedMethods.DebuggerOutput = null;
            if (face != null && Marshal.IsComObject(face)) Marshal.FinalReleaseComObject(face);
        });
        // One object serves as both client and control. Creating FileOut clears the shared
        // _debugData before any output arrives.
        DebuggerEngineImportedMethods.DebuggerClient = (IDebugClient)face;
        DebuggerEngineImportedMethods.DebuggerControl = (IDebugControl)face;
        DebuggerEngineImportedMethods.DebuggerOutput = new FileOut();

        // Callbacks are registered before the dump opens, so loading messages and command results
        // all append to _debugData.
        DebuggerEngineImportedMethods.DebuggerClient.SetOutputCallbacks(DebuggerEngineImportedMethods.DebuggerOutput);
        DebuggerEngineImportedMethods.DebuggerClient.OpenDumpFile(dumpFilePath);
        // A -1 timeout waits without limit until the engine has processed the dump, which the
        // commands below need.
        DebuggerEngineImportedMethods.DebuggerControl.WaitForEvent(0, -1);
        // Parse debugger engines for stack trace (.cxr: display exception context, kb: 20 frames, .bugcheck: bug check information)
        DebuggerEngineImportedMethods.DebuggerControl.Execute(0, ".thread", 0);
        DebuggerEngineImportedMethods.DebuggerControl.Execute(0, ".cxr", 0);
        DebuggerEngineImportedMethods.DebuggerControl.Execute(0, "kb", 0);
        DebuggerEngineImportedMethods.DebuggerControl.Execute(0, ".bugcheck", 0);
        DebuggerEngineImportedMethods.DebuggerControl.WaitForEvent(0, -1);

        // Clean up when done: delete symbols forcibly
        try
        {
            // Failures such as a missing folder are logged and do not stop parsing; a link is only
            // logged, so its target is not touched.
            var defaultSymbolLocalCache = new DirectoryInfo(
                Path.Join(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    DefaultSymbolLocalCacheDirName));
            if (!defaultSymbolLocalCache.IsSymLink()) defaultSymbolLocalCache.Delete(true);
            else Log.Error($"GetBsodDataFromDump: {defaultSymbolLocalCache} is a junction or symbolic link");
        }
        catch (Exception symbolsDictEx)
        {
            Log.Error("GetBsodDataFromDump: An exception occurred deleting symbol's default local cache folder")
                .Debug(symbolsDictEx);
        }

        // Parse the debugger output
        var bsodEvent = ParseBsodDumpData(_debugData);
        // Null here means the engine wrote no text at all into _debugData.
        if (bsodEvent == null)
        {
            Log.Error("GetBsodDataFromDump: null BSOD dump data");
            return null;
        }

        bsodEvent.DumpFilePath = dumpFilePath;

        try
        {
            // A time supplied by the caller wins; otherwise the dump file's last write time in UTC
            // is used.
            bsodEvent.BugCheckTime = bugCheckTime ?? Timestamp.FromDateTime(new FileInfo(dumpFilePath).LastWriteTimeUtc);
        }
        catch (Exception e)
        {
            Log.Error("GetBsodDataFromDump: An exception occurred getting BSOD bug check timestamp / debug session time")
                .Debug(e);
        }

        // Without a driver name, the event comes back with only the parsed fields, the dump path
        // and the time.
        if (string.IsNullOrEmpty(bsodEvent.BugCheckTopDriverServiceName))
        {
            Log.Error("GetBsodDataFromDump: BSOD driver not found");
            return bsodEvent;
        }

        // Get Driver Image path from registry values
        var driverImagePath = GetDriverImagePathFromRegistry(bsodEvent.BugCheckTopDriverServiceName);
        // The lookup order is the Services registry ImagePath, then the loaded-driver list through
        // PSAPI, then an empty string, so the field is never null.
        if (string.IsNullOrEmpty(driverImagePath))
        {
            Log.Error("GetBsodDataFromDump: BSOD driver image path not found in registry");
            driverImagePath = GetDeviceDriverFileFullPathByPsapi(bsodEvent.BugCheckTopDriverServiceName);
            if (string.IsNullOrEmpty(driverImagePath))
            {
                Log.Error("GetBsodDataFromDump: BSOD driver file path not found by PSAPI");
                driverImagePath = string.Empty;
            }
        }

        bsodEvent.BugCheckTopDriverImagePath = driverImagePath;

        try
        {
            // An empty path makes the hash call throw, which is caught and leaves the checksum
            // unset; otherwise BitConverter.ToString gives 32 hyphen-separated uppercase hex pairs
            // such as "AB-01-...".
            var hashString = BitConverter.ToString(GetHashSha256(bsodEvent.BugCheckTopDriverImagePath))
                ;
            bsodEvent.BugCheckTopDriverChecksum = hashString;
        }
        catch (Exception e)
        {
            Log.Error(
                    "GetBsodDataFromDump: An exception occurred getting BSOD checksum from driver image")
                .Debug(e);
        }

        // SetupAPI properties take priority: the name falls back from FriendlyName to DeviceDesc
        // to the INF path, and the version comes from DriverVersion. The file's version resource
        // only fills what is still empty.
        var device = GetDeviceProperties(bsodEvent.BugCheckTopDriverServiceName);
        var friendlyName = !string.IsNullOrEmpty(device.FriendlyName)
            ? device.FriendlyName
            : !string.IsNullOrEmpty(device.DeviceDesc)
                ? device.DeviceDesc
                : !string.IsNullOrEmpty(device.DriverInfPath)
                    ? device.DriverInfPath
                    : string.Empty;
        var version = !string.IsNullOrEmpty(device.DriverVersion) ? device.DriverVersion : string.Empty;

        try
        {
            // Reading version info for an empty path throws, and the catch keeps the SetupAPI name
            // and version.
            var versionInfo = FileVersionInfo.GetVersionInfo(bsodEvent.BugCheckTopDriverImagePath);
            if (string.IsNullOrEmpty(friendlyName) && !string.IsNullOrEmpty(versionInfo.FileDescription))
                friendlyName = versionInfo.FileDescription;

            // The else belongs to the inner if, so FileVersion is used only when version and
            // ProductVersion are both empty. A non-empty ProductVersion goes through
            // FileVersionInfoHelper.GetProductVersion, whose version is taken even when its error
            // message is logged.
            if (string.IsNullOrEmpty(version))
                if (!string.IsNullOrEmpty(versionInfo.ProductVersion))
                {
                    var (advertisedversion, exceptionmessage) =
                        FileVersionInfoHelper.GetProductVersion(bsodEvent.BugCheckTopDriverImagePath);
                    version = advertisedversion;
                    if (!string.IsNullOrEmpty(exceptionmessage))
                        Log.Error("GetBsodDataFromDump: " + exceptionmessage);
                }
                else if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                {
                    version = versionInfo?.FileVersion;
                }
        }
        catch (Exception e)
        {
            Log.Error(
                    "GetBsodDataFromDump: An exception occurred getting BSOD driver friendly name and version from file version info for a physical driver file on disk")
                .Debug(e);
        }

        bsodEvent.BugCheckTopDriverFriendlyName = friendlyName;
        bsodEvent.BugCheckTopDriverVersion = version;

        return bsodEvent;
    }

    /// <summary>
    ///   A member class designed to write debugger output to a string
    /// </summary>
    private class FileOut : IDebugOutputCallbacks
    {
        /// <summary>
        /// Each new FileOut clears the shared static _debugData, so output from an earlier dump is
        /// not mixed into the next parse.
        /// </summary>
        public FileOut()
        {
            _debugData = null;
        }

        public void Output(int mask, string text)
        {
            // Every message is appended whatever its mask; the first append onto null simply
            // starts the string.
            _debugData += text;
        }
    }

    /// <summary>
    ///   A static class with the imported methods for the debugger engine
    /// </summary>
    public static class DebuggerEngineImportedMethods
    {
        /// <summary>
        /// Process-wide fields holding the current debugging session; GetBsodDataFromDump sets them
        /// after DebugCreate and nulls them on exit.
        /// </summary>
        public static IDebugClient DebuggerClient;
        public static IDebugControl DebuggerControl;
        public static IDebugOutputCallbacks DebuggerOutput;

        /// <summary>
        /// Managed signature for the exported function: the interface identifier goes in by
        /// reference, and the out object receives the engine object.
        /// </summary>
        public delegate uint DebugCreate(ref Guid interfaceId,
            [MarshalAs(UnmanagedType.IUnknown)] out object face);
    }

    /// <summary>
    ///   Get drive properties
    /// </summary>
    public static DeviceProperties GetDeviceProperties(string deviceService)
    {
        // Asks SetupAPI for a device list with an empty class GUID and the All flag; the list is
        // then scanned for the matching service.
        var lpClassGuid = Guid.Empty;
        var devInfo = Setupapi.SetupDiGetClassDevs(ref lpClassGuid, null, nint.Zero,
            (uint)Setupapi.SetupDiGetClassDevsFlags.All);
        // An invalid list handle equals -1. Because ToInt64 is tested first, ToInt32 is only
        // evaluated for a value that fits.
        if (devInfo.ToInt64() == -1 && devInfo.ToInt32() == -1) return default;
        // The device list is destroyed when the method exits, on both the match return and the
        // not-found return.
        using var devInfoDisposable = new Disposable(() => { Setupapi.SetupDiDestroyDeviceInfoList(devInfo); });

        // Size must hold the structure's size before SetupDiEnumDeviceInfo fills the structure.
        var devInfoData = new Setupapi.SpDevInfoData
        {
            Size = (uint)Marshal.SizeOf(typeof(Setupapi.SpDevInfoData))
        };
        // Indices start at 0 and rise until enumeration fails past the last device; the first
        // device whose service matches case-insensitively is returned.
        for (uint id = 0; Setupapi.SetupDiEnumDeviceInfo(devInfo, id, ref devInfoData); id++)
        {
            var deviceServiceTemp = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                DeviceEnumeration.DevPropKeyDeviceService);
            if (!string.Equals(deviceService, deviceServiceTemp, StringComparison.OrdinalIgnoreCase)) continue;

            return new DeviceProperties
            {
                Service = deviceServiceTemp,
                DeviceDesc = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceDeviceDesc),
                Driver = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceDriver),
                FriendlyName = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceFriendlyName),
                DriverDate = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceDriverDate),
                DriverVersion = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceDriverVersion),
                DriverDesc = string.Empty, // no equivalent key as of Windows 10
                DriverInfPath = DeviceEnumeration.GetDeviceProperty<string>(devInfo, devInfoData,
                    DeviceEnumeration.DevPropKeyDeviceInf)
            };
        }

        return default;
    }

    /// <summary>
    ///   Get small memory dump dir from registry
    /// </summary>
    private string GetSmallMemoryDumpDirFromRegistry()
    {
        try
        {
            using var registryKey = RegistryHelper.OpenRegistryKeyFromFullName(CrashControlRegKey);
            if (registryKey == null)
            {
                Log.Error(
                    $"GetSmallMemoryDumpDirFromRegistry: registry key '{CrashControlRegKey}' is not present");
                return null;
            }

            // Returns the text form of the registry value without checking the folder;
            // GetSmallMemoryDumpFiles checks that it exists.
            var data = registryKey.GetValue(MinidumpDir)?.ToString();
            if (string.IsNullOrEmpty(data))
            {
                Log.Error(
                    $"GetSmallMemoryDumpDirFromRegistry: registry key '{CrashControlRegKey}', value '{MinidumpDir}' is empty or not present");
                return null;
            }

            return data;
        }
        catch (Exception e)
        {
            Log.Error(
                    $"GetSmallMemoryDumpDirFromRegistry: An exception occurred getting small memory dump dir from registry")
                .Debug(e);
            return null;
        }
    }

    /// <summary>
    ///   Get the dump files in the small memory dump dir
    /// </summary>
    public List<FileInfo> GetSmallMemoryDumpFiles()
    {
        // Null rather than an empty list is returned for every failure, including a folder with no
        // .dmp files, so callers must check for null.
        var smallMemoryDumpDir = GetSmallMemoryDumpDirFromRegistry();
        if (string.IsNullOrEmpty(smallMemoryDumpDir))
        {
            Log.Error($"GetSmallMemoryDumpFiles: small memory dump dir is empty or not present");
            return null;
        }

        try
        {
            if (!Directory.Exists(smallMemoryDumpDir))
            {
                Log.Error($"GetSmallMemoryDumpFiles: small memory dump dir {smallMemoryDumpDir} not found");
                return null;
            }

            var dumpFiles = new List<FileInfo>();
            // Only the top folder is searched, and every match becomes a FileInfo.
            foreach (var path in Directory.EnumerateFiles(smallMemoryDumpDir, DumpFileWildcardExtension,
                         SearchOption.TopDirectoryOnly))
                dumpFiles.Add(new FileInfo(path));

            if (dumpFiles.Count == 0)
            {
                Log.Error($"GetSmallMemoryDumpFiles: no small memory dump file in {smallMemoryDumpDir}");
                return null;
            }

            return dumpFiles;
        }
        catch (Exception e)
        {
            Log.Error(
                    $"GetSmallMemoryDumpFiles: An exception occurred getting small memory dump dir from registry")
                .Debug(e);
            return null;
        }
    }

    /// <summary>
    ///   Get Kernel-Mode Memory Dump setting
    /// </summary>
    /// <remarks>
    ///   https://learn.microsoft.com/en-us/troubleshoot/windows-client/performance/overview-kernel-memory-dump
    ///   Microsoft Windows [Version 10.0.17763.2366]
    ///
    ///   reg query HKLM\SYSTEM\CurrentControlSet\Control\CrashControl /v CrashDumpEnabled
    ///
    ///       CrashDumpEnabled    REG_DWORD    0x0|0x7 - None|Automatic memory dump
    ///       CrashDumpEnabled    REG_DWORD    0x1 - Active/Complete memory dump(?)
    ///       CrashDumpEnabled    REG_DWORD    0x2 - Kernel memory dump
    ///       CrashDumpEnabled    REG_DWORD    0x3 - Small memory dump
    ///
    ///   reg query HKLM\SYSTEM\CurrentControlSet\Control\CrashControl /v FilterPages
    ///
    ///       FilterPages    REG_DWORD    0x0|0x1 - Valid only for complete memory dump - Complete/Active memory dump
    /// </remarks>
    public string GetKernelModeMemoryDumpSetting()
    {
        // Get Kernel-Mode Memory Dump
        try
        {
            using var registryKey = RegistryHelper.OpenRegistryKeyFromFullName(CrashControlRegKey);
            if (registryKey == null)
            {
                Log.Error($"GetKernelModeMemoryDumpSetting: registry key '{CrashControlRegKey}' is not present");
                return "Unknown";
            }

            // A DWORD arrives as an int; a missing value or any other type, such as a string,
            // gives Unknown.
            var crashDumpEnabled = registryKey.GetValue(CrashDumpEnabled);
            if (crashDumpEnabled == null || crashDumpEnabled is not int)
            {
                Log.Error(
                    $"GetKernelModeMemoryDumpSetting: can't get data of [{CrashControlRegKey}] \"{CrashDumpEnabled}\"");
                return "Unknown";
            }

            // Reinterprets the int's bits as unsigned, so -1 becomes 4294967295, which falls to
            // the default Unknown case.
            var crashDumpEnabledIntValue = BitConverter.ToUInt32(BitConverter.GetBytes((int)crashDumpEnabled), 0);
            switch (crashDumpEnabledIntValue)
            {
                case 0:
                    return "None (CrashDumpEnabled=0)";
                case 1:
                    // https://learn.microsoft.com/en-us/troubleshoot/windows-client/performance/overview-kernel-memory-dump#complete-and-active-memory-dump
                    // Note: Reserved for internal use: 0x00020000 = FilterPages = TRUE
                    // This REG_DWORD value is using the same value of 1
                    var filterPages = registryKey.GetValue(FilterPages);
                    // Only a FilterPages DWORD of 1 reports an active dump; a missing value, a
                    // non-DWORD or any other number logs the error below and reports a complete
                    // dump.
                    if (filterPages is int)
                        if (BitConverter.ToUInt32(BitConverter.GetBytes((int)filterPages), 0) == 1)
                            return "Active memory dump (CrashDumpEnabled=1, FilterPages=1)";

                    Log.Error($"GetKernelModeMemoryDumpSetting: can't get data of [{CrashControlRegKey}] \"{FilterPages}\"");
                    return "Complete memory dump (CrashDumpEnabled=1)";
                case 2:
                    return "Kernel memory dump (CrashDumpEnabled=2)";
                case 3:
                    return "Small memory dump (CrashDumpEnabled=3)";
                case 7:
                    return "Automatic memory dump (CrashDumpEnabled=7)";
                default:
                    return "Unknown";
            }
        }
        catch (Exception e)
        {
            Log.Error(
                    $"GetKernelModeMemoryDumpSetting: An exception occurred getting Kernel-Mode Memory Dump setting from registry")
                .Debug(e);
            return "Unknown";
        }
    }
}
