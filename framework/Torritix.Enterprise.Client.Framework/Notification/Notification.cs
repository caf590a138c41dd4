using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Notification
{
    /// <summary>
    /// When a plugin that takes notifications is activated for them.
    /// </summary>
    public enum NotifyingActivationMode
    {
        Manual,
        Automatic,
        ActivatedAlways,
        ActivatedNone,
        OnceActive,
        BackgroundWithTriggers,
        RejectAll,
    }

    /// <summary>
    /// Which notifications a plugin takes.
    /// </summary>
    public abstract class NotifyingMode
    {
        public abstract bool Accepts(Guid eventId);
    }

    /// <summary>
    /// Takes only the listed notifications.
    /// </summary>
    public class NotifyIncluding : NotifyingMode
    {
        private readonly HashSet<Guid> _EventIds;

        public NotifyIncluding(params Guid[] eventIds) : this((IEnumerable<Guid>)eventIds)
        {
        }

        public NotifyIncluding(IEnumerable<Guid> eventIds)
        {
            _EventIds = new HashSet<Guid>(eventIds ?? Enumerable.Empty<Guid>());
        }

        public IEnumerable<Guid> EventIdList => _EventIds;

        public override bool Accepts(Guid eventId) => _EventIds.Contains(eventId);
    }

    /// <summary>
    /// Takes every notification.
    /// </summary>
    public class NotifyAlways : NotifyingMode
    {
        public override bool Accepts(Guid eventId) => true;
    }

    /// <summary>
    /// Takes every notification but the listed ones.
    /// </summary>
    public class NotifyExcluding : NotifyingMode
    {
        private readonly HashSet<Guid> _EventIds;

        public NotifyExcluding(params Guid[] eventIds)
        {
            _EventIds = new HashSet<Guid>(eventIds ?? Array.Empty<Guid>());
        }

        public IEnumerable<Guid> EventIdList => _EventIds;

        public override bool Accepts(Guid eventId) => !_EventIds.Contains(eventId);
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.Notification
{
    public class NotificationArgument
    {
        public NotificationArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class NotificationArgumentList : List<NotificationArgument>
    {
        public NotificationArgumentList Add(string name, object value)
        {
            Add(new NotificationArgument(name, value));
            return this;
        }

        public static List<NotificationArgument> Add(List<NotificationArgument> list, string name, object value)
        {
            list.Add(new NotificationArgument(name, value));
            return list;
        }
    }
}
