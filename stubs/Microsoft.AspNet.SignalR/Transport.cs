// Replaces SignalR's OWIN endpoint (not served by the registries): MapSignalR routes ~/signalr/poll and
// ~/signalr/send to a plain IHttpHandler. GET poll?since=N returns {"last":M,"messages":[{"id","hub","method","args"}]};
// POST send with form fields hub, method and args (a JSON array) runs that public method on a new instance of the
// hub class (found in the assemblies that reference this one), with the request's user as its Context, and returns
// {"result":...}; a hub marked [Authorize] answers 401 to a caller who is not signed in. A poll sees the messages for
// everybody and those sent to its own user.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Routing;
using System.Web.Script.Serialization;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Owin
{
    public static class SignalRAppBuilderExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            lock (RouteTable.Routes)
                if (!RouteTable.Routes.OfType<SignalRRoute>().Any())
                    RouteTable.Routes.Insert(0, new SignalRRoute());
            return app;
        }
    }

    // A route that only matches incoming requests, so it never takes part in generating URLs for MVC links.
    class SignalRRoute : RouteBase, IRouteHandler, IHttpHandler
    {
        public override RouteData GetRouteData(HttpContextBase context)
        {
            var path = context.Request.AppRelativeCurrentExecutionFilePath.TrimEnd('/').ToLowerInvariant();
            return path == "~/signalr/poll" || path == "~/signalr/send" ? new RouteData(this, this) : null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            var req = context.Request;
            var res = context.Response;
            var json = new JavaScriptSerializer();
            res.ContentType = "application/json";
            res.Cache.SetCacheability(HttpCacheability.NoCache);
            if (req.AppRelativeCurrentExecutionFilePath.TrimEnd('/').EndsWith("poll", StringComparison.OrdinalIgnoreCase))
            {
                long since;
                res.Write(json.Serialize(BroadcastLog.Since(long.TryParse(req.QueryString["since"], out since) ? since : (long?)null,
                    context.User?.Identity.IsAuthenticated == true ? context.User.Identity.GetUserId() : null)));
                return;
            }
            if (req.HttpMethod != "POST") { res.StatusCode = 405; return; }
            var args = json.Deserialize<object[]>(req.Form["args"] ?? "[]") ?? new object[0];
            var stubs = typeof(Hub).Assembly.GetName().Name;
            var hubType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == stubs)).SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract
                    && string.Equals(BroadcastLog.HubName(t), req.Form["hub"], StringComparison.OrdinalIgnoreCase));
            var method = hubType?.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => string.Equals(m.Name, req.Form["method"], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            if (method == null) { res.StatusCode = 404; return; }
            if (hubType.IsDefined(typeof(AuthorizeAttribute), true) && context.User?.Identity.IsAuthenticated != true) { res.StatusCode = 401; return; }
            var parameters = method.GetParameters();
            var values = args.Select((a, i) => Convert(a, parameters[i].ParameterType)).ToArray();
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(context.User);
            var result = method.Invoke(hub, values);
            res.Write(json.Serialize(new Hashtable { ["result"] = result }));
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
