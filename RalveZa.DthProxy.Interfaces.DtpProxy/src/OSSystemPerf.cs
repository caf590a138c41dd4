namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // OS System Performance
    public class OSSystemPerf
    {
        /// <summary>
        /// All counters are unsigned whole numbers, so per-second rates lose any fraction; null
        /// means not sampled.
        /// </summary>
        public ulong? ProcessorQueueLength;         // Total Queue Length
        public ulong? Threads;                      // Number of Threads active across all processes
        public ulong? Processes;                    // Number of Processes
        /// <summary>
        /// Seconds since boot; for example 90000 is 25 hours.
        /// </summary>
        public ulong? SystemUpTimeInSeconds;        // System PerfTime
        public ulong? FileReadBytesPerSec;          // Counter for File Read Operations in Bytes/sec
        public ulong? FileReadOperationsPerSec;     // Counter to track the rate of the file read operations that are occurring
        public ulong? FileWriteBytesPerSec;         // Counter for File Write Operations in Bytes/sec
        public ulong? FileWriteOperationsPerSec;    // Counter to track the rate of the file write operations that are occurring
    }
}
