/*
 * States of SubAgentStatus. Unknown is value zero and therefore the default.
 */
namespace Torritix.UUE.PowerPlugin.UI.Constants
{
    public enum SubAgentStatus
    {
        Unknown,

        Starting,

        Running,

        Stopping,

        Stopped,

        Error
    }
}
