using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Web;

namespace DRAMELIA.Hubs
{
    [HubName("chatHub")]
    public class ChatHub : Hub
    {
        public void SendMessage(string senderId, string receiverId, string message, string time)
        {
            Clients.All.onNewMessage(senderId, receiverId, message, time);
        }
    }
}
