/*
 * Gives storage errors their own subtype of ConfigurationException, with the three usual exception
 * constructors and no added state. It is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.FrameworkCore.Diagnostics;

namespace Torritix.Obviria.Configuration.Storage
{
    [ExcludeFromCodeCoverage]
    public class StorageIntegrityException : ConfigurationException
    {
        #region Constructors

        public StorageIntegrityException()
        {
        }

        public StorageIntegrityException(String message)
            : base(message)
        {
        }

        public StorageIntegrityException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
