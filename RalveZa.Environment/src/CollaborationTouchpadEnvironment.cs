using System;

namespace RalveZa.Environment
{
    /// <summary>
    /// The collaboration touchpad's hold on the process: whoever set the touchpad agent up subscribes its release
    /// to <see cref="Uninitializing"/>; the host calls UnInit first when it stops, before the plugins stop.
    /// </summary>
    public static class CollaborationTouchpadEnvironment
    {
        public static event Action Uninitializing;

        public static void UnInit()
        {
            Uninitializing?.Invoke();
        }
    }
}
