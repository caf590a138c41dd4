using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;

namespace Torritix.Astra.Sdk.Transmitter.Common
{
    /// <summary>Raised for an error the SDK handled.</summary>
    public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);
}
