// Replaces Microsoft.AspNet.SignalR (not served by the registries): hubs whose client calls go into an
// in-memory broadcast log that browsers poll through the small transport in Transport.cs. A call on
// Clients.Users(ids) reaches only the polls of those users, told apart by their user id (GetUserId).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName) { HubName = hubName; }
        public string HubName { get; }
    }

    public class HubCallerContext
    {
        public HubCallerContext(IPrincipal user) { User = user; }
        public IPrincipal User { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    // Calls on a hub that carries it are refused unless the caller is signed in.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAttribute : Attribute { }

    public abstract class Hub
    {
        protected Hub() { Clients = new HubClients(BroadcastLog.HubName(GetType())); }
        public HubClients Clients { get; set; }
        public HubCallerContext Context { get; set; }
    }

    public class HubClients
    {
        readonly string hub;
        public HubClients(string hubName) { hub = hubName; All = new ClientsProxy(hubName, null); }
        public dynamic All { get; }
        public dynamic Users(IList<string> userIds) => new ClientsProxy(hub, userIds);
    }

    public class HubContext
    {
        public HubContext(string hubName) { Clients = new HubClients(hubName); }
        public HubClients Clients { get; }
    }

    public class ConnectionManager
    {
        public HubContext GetHubContext<T>() where T : Hub => new HubContext(BroadcastLog.HubName(typeof(T)));
    }

    public static class GlobalHost
    {
        public static ConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    // Every call on Clients.All or Clients.Users(...), whatever its name and arguments, is appended to the log
    // with the users it is for (null: everybody).
    class ClientsProxy : DynamicObject
    {
        readonly string hub;
        readonly IList<string> users;
        public ClientsProxy(string hub, IList<string> users) { this.hub = hub; this.users = users; }
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            BroadcastLog.Add(hub, binder.Name, args, users);
            result = null;
            return true;
        }
    }

    static class BroadcastLog
    {
        const int Keep = 200;
        static readonly List<Dictionary<string, object>> messages = new List<Dictionary<string, object>>();
        static readonly Dictionary<long, IList<string>> recipients = new Dictionary<long, IList<string>>();
        static long last;

        public static string HubName(Type t) =>
            t.GetCustomAttributes(typeof(HubNameAttribute), true).Cast<HubNameAttribute>().FirstOrDefault()?.HubName ?? t.Name;

        public static void Add(string hub, string method, object[] args, IList<string> users)
        {
            lock (messages)
            {
                messages.Add(new Dictionary<string, object> { ["id"] = ++last, ["hub"] = hub, ["method"] = method, ["args"] = args });
                if (users != null) recipients[last] = users;
                if (messages.Count > Keep)
                {
                    recipients.Remove((long)messages[0]["id"]);
                    messages.RemoveAt(0);
                }
            }
        }

        // The last sequence number and the messages after `since` that are for this user (none when since is null).
        public static Dictionary<string, object> Since(long? since, string userId)
        {
            lock (messages)
                return new Dictionary<string, object>
                {
                    ["last"] = last,
                    ["messages"] = since == null ? new List<Dictionary<string, object>>() : messages.Where(m => (long)m["id"] > since
                        && (!recipients.TryGetValue((long)m["id"], out var users) || userId != null && users.Contains(userId))).ToList()
                };
        }
    }
}
