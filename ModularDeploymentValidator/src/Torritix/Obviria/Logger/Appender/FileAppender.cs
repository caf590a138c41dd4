/*
 * Wraps the logger's own file appender so callers can set the target file, text encoding and
 * locking model without touching the inner library types. Every property forwards straight to the
 * one inner appender, which LogAppender also reaches through BaseAppender for layout, filters and
 * activation. Locking models cross the boundary in both directions: the setter unwraps a public
 * model to its inner object, and the getter rewraps whatever inner model is current through
 * LockingModelBase.Create. RollingFileAppender passes its inner appender down to this class, so
 * both wrappers act on the same object.
 */
using System.Text;

namespace Torritix.Obviria.Logger.Appender
{
    public class FileAppender : LogAppender
    {
        /// <summary>
        /// Set once in the internal constructor; a rolling subclass stores the same instance here
        /// and in its own field.
        /// </summary>
        private readonly Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender _Appender;

        internal override log4net.Appender.AppenderSkeleton BaseAppender
        {
            get
            {
                return _Appender;
            }
        }

        public string File
        {
            get
            {
                return _Appender.File;
            }
            set
            {
                _Appender.File = value;
            }
        }

        public LockingModelBase LockingModel
        {
            // Builds a new wrapper on every read, so two reads return distinct objects around the
            // same inner lock; an unrecognised or unset inner model throws.
            get
            {
                return LockingModelBase.Create(_Appender.LockingModel);
            }
            // Only the inner model is kept, and a null value fails here because BaseLockingModel
            // is read from it.
            set
            {
                _Appender.LockingModel = value.BaseLockingModel;
            }
        }

        public Encoding Encoding
        {
            get
            {
                return _Appender.Encoding;
            }
            set
            {
                _Appender.Encoding = value;
            }
        }

        /// <summary>
        /// Creates a fresh inner appender; the internal overload instead wraps one that already
        /// exists, as LogAppender.Create does.
        /// </summary>
        public FileAppender()
            : this(new Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender())
        {
        }

        internal FileAppender(Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender appender)
        {
            _Appender = appender;
        }

        /// <summary>
        /// The internal constructor stops code outside this assembly from deriving further models.
        /// </summary>
        public abstract class LockingModelBase
        {
            internal abstract Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.LockingModelBase BaseLockingModel { get; }

            internal LockingModelBase()
            {
            }

            internal static LockingModelBase Create(Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.LockingModelBase lockingModelBase)
            {
                // Type patterns never match null, so a missing inner model falls to default and
                // throws just as an unknown type does.
                switch (lockingModelBase)
                {
                    case Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.ExclusiveLock exclusiveLock:
                    {
                        return new ExclusiveLock(exclusiveLock);
                    }
                    case Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.InterProcessLock distributedLock:
                    {
                        return new InterProcessLock(distributedLock);
                    }
                    case Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.MinimalLock minimalLock:
                    {
                        return new MinimalLock(minimalLock);
                    }
                    default:
                    {
                        throw new System.ArgumentOutOfRangeException(nameof(lockingModelBase));
                    }
                }
            }
        }

        public sealed class ExclusiveLock : LockingModelBase
        {
            private readonly Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.ExclusiveLock _FileLock;

            internal override Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.LockingModelBase BaseLockingModel
            {
                get
                {
                    return _FileLock;
                }
            }

            /// <summary>
            /// Creates its own inner lock; the internal overload wraps one handed over by Create.
            /// </summary>
            public ExclusiveLock()
            {
                _FileLock = new Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.ExclusiveLock();
            }

            internal ExclusiveLock(Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.ExclusiveLock fileLock)
            {
                _FileLock = fileLock;
            }
        }

        public sealed class InterProcessLock : LockingModelBase
        {
            private readonly Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.InterProcessLock _FileLock;

            internal override Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.LockingModelBase BaseLockingModel
            {
                get
                {
                    return _FileLock;
                }
            }

            public InterProcessLock()
            {
                _FileLock = new Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.InterProcessLock();
            }

            internal InterProcessLock(Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.InterProcessLock fileLock)
            {
                _FileLock = fileLock;
            }
        }

        public sealed class MinimalLock : LockingModelBase
        {
            private readonly Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.MinimalLock _FileLock;

            internal override Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.LockingModelBase BaseLockingModel
            {
                get
                {
                    return _FileLock;
                }
            }

            public MinimalLock()
            {
                _FileLock = new Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.MinimalLock();
            }

            /// <summary>
            /// Used by Create to wrap a minimal lock already set on the inner appender.
            /// </summary>
            internal MinimalLock(Torritix.Obviria.Logger.Log4NetLib.Appender.FileAppender.MinimalLock fileLock)
            {
                _FileLock = fileLock;
            }
        }
    }
}
