/*
 * Event data holding an optional list of systray ids raised with restored notifications; the list
 * is null when no ids were supplied.
 */
namespace BELVEDOR.NotificationPlugin
{
    internal class NewNotificationsRestoredEventArgs : EventArgs
    {
        public List<Guid>? SystrayIdList { get; }
        public NewNotificationsRestoredEventArgs(List<Guid>? systrayIdList = null)
        {
            SystrayIdList = systrayIdList;
        }
    }
}
