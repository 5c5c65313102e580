/*
 * Pushes a message, link, count and role number to every connected client through the global hub
 * context, so code outside hubs can call it.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Web;

namespace DRAMELIA
{
    [HubName("notificationHub")]
    public class NotificationHub : Hub
    {
        public static void SendNotification(string message, string link, string count, int role)
        {
            var hubContext = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            hubContext.Clients.All.onNewNotification(message, link, count, role);
        }
    }

}
