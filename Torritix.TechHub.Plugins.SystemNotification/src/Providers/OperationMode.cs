/*
 * Defines three distinct operation modes; Default aliases Standalone, so both equal 0.
 */
using System.Collections.Concurrent;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Interfaces;

namespace Torritix.TechHub.Plugins.SystemNotification.Providers;

internal enum OperationMode
{
    Standalone = 0,
    Worker = 1,
    Exclusive = 2,
    Default = Standalone
}
