/*
 * Base for alerts that use the common six-word layout, shared by the adapter, battery and dock
 * alerts.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    internal abstract class UserMessage : MessageBase
    {
        /// <summary>
        /// Word indexes into Data; DataSize is the total word count, 6.
        /// </summary>
        protected static class UserMessageDataLayout
        {
            public static readonly int Category = 0;
            public static readonly int Info1 = 1;
            public static readonly int Cause = 2;
            public static readonly int Impact = 3;
            public static readonly int Info2 = 4;
            public static readonly int Remedy = 5;
            public static readonly int DataSize = 6;
        }

        protected UserMessage(ushort[] data) : base(data)
        { }
    }
}
