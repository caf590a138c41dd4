/*
 * Carries battery usage analysis as nullable fields: hours split by power source, insertion
 * counts, and battery sessions counted by length.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class BatterySessionAnalysis
    {
        public float? HoursOn;
        public float? HoursOnAc;
        public float? HoursOnBattery;

        public int? NumberOfAcInsertion;
        public int? NumberOfBatteryInsertion;

        /// <summary>
        /// The duration-bucket fields below each count sessions in one length range, but nothing
        /// here makes their sum match this total.
        /// </summary>
        public int? NumberOfBatterySession;
        public int? BatterySession0To30Mins;
        public int? BatterySession31MinsTo1Hr;
        public int? BatterySession1HrTo2Hrs;
        public int? BatterySession2HrsTo3Hrs;
        public int? BatterySession3HrsTo4Hrs;
        public int? BatterySession4HrsTo6Hrs;
        public int? BatterySession6HrsTo8Hrs;
        public int? BatterySession8HrsTo12Hrs;
        public int? BatterySessionGreaterThanOrEqualTo12Hrs;
    };
}
