/*
 * Groups a first-in, first-out queue of user actions and one of operation results, both created
 * empty.
 */
using System.Collections.Generic;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    internal class ResponseQueues
    {
        public Queue<UserAction> UserActions { get; } = new();

        public Queue<OperationResult> OperationResults { get; } = new();
    }
}
