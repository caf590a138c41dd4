using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The arguments of an agent event raised by id (<c>IAgent.RaiseEvent</c>).
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
        public static new readonly EventManagerArgs Empty = new EventManagerArgs(null);

        public EventManagerArgs(object data)
        {
            Data = data;
        }

        public object Data { get; }

        public object Tag { get; set; }

        public string EventName { get; set; }
    }
}
