/*
 * Broadcasts a chat count and receiver id to every connected client, and can be called from
 * outside a hub.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace DRAMELIA
{
	[HubName("chatNotification")]
	public class ChatNotification : Hub
	{
		public static void SendChatNotification(int count, string receiverId)
		{
			GlobalHost.ConnectionManager.GetHubContext<ChatNotification>().Clients.All.onNewChatNotification(count, receiverId);
		}
	}
}
