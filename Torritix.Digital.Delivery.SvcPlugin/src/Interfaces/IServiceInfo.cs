/*
 * Declares a delegate for elapsed-event handlers that receive only the sender.
 */
using Torritix.D3.Core.Common;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.Models;
using DeviceLicensing;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public delegate void DDAElapsedEventHandler(object sender);
}
