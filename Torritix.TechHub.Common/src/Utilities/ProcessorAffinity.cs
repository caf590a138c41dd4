using System.Runtime.InteropServices;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Win32 = Windows.Win32.PInvoke;
using Windows.Win32.Foundation;
using Windows.Win32.System.SystemInformation;

namespace Torritix.TechHub.Common.Utilities
{
    /// <summary>One logical processor: its socket (package), group and number; runs code pinned to it.</summary>
    public sealed class ProcessorAffinity : IProcessorAffinity
    {
        private const int RelationProcessorPackage = 3;
        private readonly ushort _group;

        private ProcessorAffinity(uint socketId, ushort group, uint number)
        {
            SocketId = socketId;
            _group = group;
            ThreadId = number;
            CoreId = $"{group}-{number}";
        }

        public uint SocketId { get; }

        public string CoreId { get; }

        public uint ThreadId { get; }

        /// <summary>Runs the action on this processor, then gives the thread its former affinity back.</summary>
        public void Run(Action action)
        {
            var thread = new HANDLE(-2); // the current-thread pseudo handle
            var affinity = new GROUP_AFFINITY { Group = _group, Mask = (nuint)1 << (int)ThreadId };
            if (!Win32.SetThreadGroupAffinity(thread, affinity, out var previous))
            {
                throw new InvalidOperationException($"failed to pin the thread to processor {CoreId}: error {Marshal.GetLastWin32Error()}");
            }

            try
            {
                action();
            }
            finally
            {
                Win32.SetThreadGroupAffinity(thread, previous, out _);
            }
        }

        /// <summary>Every logical processor, the socket id counting the processor packages in the order Windows lists them.</summary>
        public static IEnumerable<IProcessorAffinity> GetAllProcessorAffinities(IDtpLog log)
        {
            uint length = 0;
            Win32.GetLogicalProcessorInformationEx(RelationProcessorPackage, 0, ref length);
            nint buffer = Marshal.AllocHGlobal((int)length);
            try
            {
                if (!Win32.GetLogicalProcessorInformationEx(RelationProcessorPackage, buffer, ref length))
                {
                    throw new InvalidOperationException($"GetLogicalProcessorInformationEx failed: error {Marshal.GetLastWin32Error()}");
                }

                var result = new List<IProcessorAffinity>();
                uint socket = 0;
                for (int offset = 0; offset < length; socket++)
                {
                    nint entry = buffer + offset;
                    // SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX: Relationship, Size, then PROCESSOR_RELATIONSHIP
                    // (GroupCount at 30, the GROUP_AFFINITY masks from 32).
                    int groupCount = Marshal.ReadInt16(entry, 30);
                    for (int g = 0; g < groupCount; g++)
                    {
                        var mask = Marshal.PtrToStructure<GROUP_AFFINITY>(entry + 32 + g * Marshal.SizeOf<GROUP_AFFINITY>());
                        for (uint n = 0; n < nuint.Size * 8; n++)
                        {
                            if (((ulong)mask.Mask >> (int)n & 1) != 0)
                            {
                                result.Add(new ProcessorAffinity(socket, mask.Group, n));
                            }
                        }
                    }

                    offset += Marshal.ReadInt32(entry, 4);
                }

                log?.Debug($"{result.Count} logical processors in {socket} sockets");
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
