using System;

namespace Torritix.Obviria.FrameworkCore.Sens
{
    internal class SensEventArgs : EventArgs
    {
        public SensEventType EventType { get; }

        public string UserName { get; }

        public SensEventArgs(SensEventType eventType, string userName)
        {
            EventType = eventType;
            UserName = userName;
        }
    }

    public class SensLogonEventArgs : EventArgs
    {
        public string UserName { get; }

        public SensLogonEventArgs(string userName)
        {
            UserName = userName;
        }
    }
}
