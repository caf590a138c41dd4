using System;
using System.IO;
using System.Xml.Linq;
using log4net.Layout;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// Wraps a log4net layout.
    /// </summary>
    public abstract class LogLayout
    {
        internal abstract LayoutSkeleton BaseLayout { get; }

        /// <summary>
        /// True when the layout leaves the exception text to the appender.
        /// </summary>
        public bool IgnoresException
        {
            get => BaseLayout.IgnoresException;
            set => BaseLayout.IgnoresException = value;
        }

        internal virtual void OnLoad() => BaseLayout.ActivateOptions();

        internal static LogLayout Create(LayoutSkeleton layout)
        {
            switch (layout)
            {
                case null:
                    return null;
                case FuncLayout funcLayout:
                    return funcLayout.Owner;
                case log4net.Layout.SimpleLayout simpleLayout:
                    return new SimpleLayout(simpleLayout);
                default:
                    throw new ArgumentOutOfRangeException(nameof(layout));
            }
        }

        /// <summary>
        /// A log4net layout that writes what a function makes of each event, one event a line.
        /// </summary>
        internal sealed class FuncLayout : LayoutSkeleton
        {
            private readonly Func<LoggingEvent, string> _Format;

            public LogLayout Owner { get; }

            public FuncLayout(LogLayout owner, Func<LoggingEvent, string> format)
            {
                Owner = owner;
                _Format = format;
            }

            public override void ActivateOptions()
            {
            }

            public override void Format(TextWriter writer, log4net.Core.LoggingEvent loggingEvent)
            {
                writer.WriteLine(_Format(new LoggingEvent(loggingEvent)));
            }
        }
    }

    /// <summary>
    /// "LEVEL - message" lines.
    /// </summary>
    public sealed class SimpleLayout : LogLayout
    {
        private readonly log4net.Layout.SimpleLayout _Layout;

        internal override LayoutSkeleton BaseLayout => _Layout;

        public SimpleLayout()
            : this(new log4net.Layout.SimpleLayout())
        {
        }

        internal SimpleLayout(log4net.Layout.SimpleLayout layout)
        {
            _Layout = layout;
        }
    }

    /// <summary>
    /// One line per event, as the pattern function writes it.
    /// </summary>
    public sealed class PatternLayout : LogLayout
    {
        private readonly FuncLayout _Layout;

        internal override LayoutSkeleton BaseLayout => _Layout;

        public PatternLayout(Func<LoggingEvent, string> pattern)
        {
            _Layout = new FuncLayout(this, pattern);
        }
    }

    /// <summary>
    /// One XML element per event; <see cref="Root"/> gives the element the file's entries stand in.
    /// </summary>
    public sealed class XmlLayout : LogLayout
    {
        private const string _Content = "\u2063";

        private readonly FuncLayout _Layout;

        private XElement _Root;

        internal override LayoutSkeleton BaseLayout => _Layout;

        public XmlLayout(Func<LoggingEvent, XElement> format)
        {
            _Layout = new FuncLayout(this, loggingEvent => format(loggingEvent).ToString());
        }

        public XElement Root
        {
            get => _Root;
            set
            {
                _Root = value;
                // The root's start tag heads a new file and its end tag closes it.
                var parts = new XElement(value.Name, value.Attributes(), _Content).ToString().Split(_Content);
                _Layout.Header = parts[0] + Environment.NewLine;
                _Layout.Footer = parts[1] + Environment.NewLine;
            }
        }
    }
}
