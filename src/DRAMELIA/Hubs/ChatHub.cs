using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Collections.Generic;
using System.Web;

namespace DRAMELIA.Hubs
{
    /// <summary>
    /// Only signed-in connections reach SendMessage, so Context.User below always has a user id to
    /// read.
    /// </summary>
    [Authorize]
    [HubName("chatHub")]
    public class ChatHub : Hub
    {
        public void SendMessage(string senderId, string receiverId, string message, string time)
        {
            // The sender is the signed-in user of the connection, and only the two people of the chat get the message.
            senderId = Context.User.Identity.GetUserId();
            // The message goes only to the connections of these two user ids, which may include
            // several of the same user.
            Clients.Users(new List<string> { senderId, receiverId }).onNewMessage(senderId, receiverId, message, time);
        }
    }
}
