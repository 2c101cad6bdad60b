/*
 * Callback that receives a sent notification together with its sent pickup id.
 */
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common
{
    public delegate void SaveSentNotificationHandler(Notification sentNotification, string sentPickupId);
}
