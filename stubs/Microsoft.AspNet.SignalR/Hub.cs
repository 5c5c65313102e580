// Replaces Microsoft.AspNet.SignalR (not served by the registries): hubs whose client calls go into an
// in-memory broadcast log that browsers poll through the small transport in Transport.cs.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName) { HubName = hubName; }
        public string HubName { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        protected Hub() { Clients = new HubClients(BroadcastLog.HubName(GetType())); }
        public HubClients Clients { get; set; }
    }

    public class HubClients
    {
        public HubClients(string hubName) { All = new ClientsProxy(hubName); }
        public dynamic All { get; }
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

    // Every call on Clients.All, whatever its name and arguments, is appended to the log.
    class ClientsProxy : DynamicObject
    {
        readonly string hub;
        public ClientsProxy(string hub) { this.hub = hub; }
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            BroadcastLog.Add(hub, binder.Name, args);
            result = null;
            return true;
        }
    }

    static class BroadcastLog
    {
        const int Keep = 200;
        static readonly List<Dictionary<string, object>> messages = new List<Dictionary<string, object>>();
        static long last;

        public static string HubName(Type t) =>
            t.GetCustomAttributes(typeof(HubNameAttribute), true).Cast<HubNameAttribute>().FirstOrDefault()?.HubName ?? t.Name;

        public static void Add(string hub, string method, object[] args)
        {
            lock (messages)
            {
                messages.Add(new Dictionary<string, object> { ["id"] = ++last, ["hub"] = hub, ["method"] = method, ["args"] = args });
                if (messages.Count > Keep) messages.RemoveAt(0);
            }
        }

        // The last sequence number and the messages after `since` (none when since is null).
        public static Dictionary<string, object> Since(long? since)
        {
            lock (messages)
                return new Dictionary<string, object>
                {
                    ["last"] = last,
                    ["messages"] = since == null ? new List<Dictionary<string, object>>() : messages.Where(m => (long)m["id"] > since).ToList()
                };
        }
    }
}
