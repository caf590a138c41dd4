using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Serves as a representation of an exception that occurs when
    /// an exception with the BiosBatteryInterface has occured.
    /// </summary>
    /// ------------------------------------------------------------------------
    [ExcludeFromCodeCoverage]
    // ReSharper disable once InconsistentNaming
    public class BiosBatteryInterfaceException : Exception
    {
        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initialize a new instance of the <see cref="BiosBatteryInterfaceException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// ------------------------------------------------------------------------
        public BiosBatteryInterfaceException(string msg)
            : base(msg)
        { }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initialize a new instance of the <see cref="BiosBatteryInterfaceException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="inner">The inner.</param>
        /// ------------------------------------------------------------------------
        public BiosBatteryInterfaceException(string msg, Exception inner)
            : base(msg, inner)
        { }
    }
}
