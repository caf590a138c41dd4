/*
 * Persona values select which power profile PersonaSettings applies; None, last and implicitly
 * valued 4, is the unset default in PersistentSettings and makes SetPersonaSettings return false.
 */
using Torritix.Obviria;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using System.Linq.Expressions;    

namespace RalveZa.Plugin.BatteryExtender
{
    public enum Persona
    {
        DesktopReplacement,//0
        MarathonUser,//1
        HighPerformanceUser,//2
        CorridorWarrior,//3
        None
    };

    public enum BatteryExtenderToastAction
    {
        GoTo_RalveZa,
    }
}
