// Replaces Microsoft.Owin.Host.SystemWeb and the cookie middleware of Microsoft.Owin.Security.Cookies (they need the
// Owin package, which the registries do not serve). An IHttpModule runs the class named by the appSetting
// owin:AppStartup once, gives each request an IOwinContext holding the objects of the CreatePerOwinContext
// factories (disposed at the end of the request), and turns a valid authentication cookie into HttpContext.User.
// The cookie holds the identity's claims and times, protected with MachineKey.Protect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Security;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        static readonly object Gate = new object();
        static IAppBuilder app;

        internal static IAppBuilder App { get { lock (Gate) return app ?? (app = Start()); } }

        public void Init(HttpApplication application)
        {
            _ = App;
            application.AuthenticateRequest += (sender, e) => Authenticate(new HttpContextWrapper(((HttpApplication)sender).Context));
            application.EndRequest += (sender, e) => (((HttpApplication)sender).Context.Items[OwinContext.ItemKey] as IDisposable)?.Dispose();
        }

        public void Dispose() { }

        static IAppBuilder Start()
        {
            var builder = new AppBuilder();
            builder.Factories(); // made now, so that requests only read them
            builder.CookieOptions();
            var name = System.Web.Configuration.WebConfigurationManager.AppSettings["owin:AppStartup"];
            // Without that appSetting this stub runs no start-up class, while the real host then
            // looks for an OwinStartup attribute or a class named Startup.
            if (string.IsNullOrEmpty(name)) return builder;
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("The OWIN start-up class '" + name + "' was not found.");
            type.GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance(type), new object[] { builder });
            return builder;
        }

        static void Authenticate(HttpContextBase http)
        {
            var owin = http.GetOwinContext();
            foreach (var options in App.CookieOptions().Where(o => o.AuthenticationMode == AuthenticationMode.Active))
            {
                var ticket = CookieAuthenticationManager.Read(http.Request.Cookies[options.CookieName]?.Value, options);
                if (ticket == null) continue;
                var context = new CookieValidateIdentityContext(owin, ticket.Item1, ticket.Item2, options);
                options.Provider?.ValidateIdentity(context).GetAwaiter().GetResult();
                if (context.Identity == null) continue;
                var p = context.Properties;
                var now = DateTimeOffset.UtcNow;
                if (options.SlidingExpiration && p.IssuedUtc != null && p.ExpiresUtc != null && now - p.IssuedUtc.Value > p.ExpiresUtc.Value - now)
                    owin.Authentication.SignIn(new AuthenticationProperties { IsPersistent = p.IsPersistent }, context.Identity);
                http.User = Thread.CurrentPrincipal = new ClaimsPrincipal(context.Identity);
                return;
            }
            // Anonymous: as IIS's default authentication module does, a principal whose identity is not authenticated.
            if (http.User == null) http.User = Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity());
        }
    }

    sealed class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    sealed class OwinContext : IOwinContext, IDisposable
    {
        internal const string ItemKey = "owin.Context";
        readonly IAppBuilder app;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<IDisposable> made = new List<IDisposable>();

        public OwinContext(HttpContextBase http, IAppBuilder app)
        {
            this.app = app;
            Authentication = new CookieAuthenticationManager(http, app.CookieOptions());
        }

        public IAuthenticationManager Authentication { get; }

        // The CreatePerOwinContext objects are made on first use; their factories may read the ones registered before.
        public T Get<T>(string key)
        {
            // The real IdentityFactoryMiddleware makes each registered object when the request
            // passes through it, whether or not it is used; here only the keys that are asked for
            // are built.
            if (!values.TryGetValue(key, out var value))
            {
                if (!app.Factories().TryGetValue(key, out var factory)) return default(T);
                values[key] = value = factory(this);
                if (value is IDisposable disposable) made.Add(disposable);
            }
            return (T)value;
        }

        public void Dispose()
        {
            for (var i = made.Count - 1; i >= 0; i--) made[i].Dispose();
            made.Clear();
            values.Clear();
        }
    }

    sealed class CookieAuthenticationManager : IAuthenticationManager
    {
        readonly HttpContextBase http;
        readonly List<CookieAuthenticationOptions> all;

        public CookieAuthenticationManager(HttpContextBase http, List<CookieAuthenticationOptions> all)
        {
            this.http = http;
            this.all = all;
        }

        public void SignIn(params ClaimsIdentity[] identities) => SignIn(new AuthenticationProperties(), identities);

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities)
                foreach (var options in all.Where(o => o.AuthenticationType == identity.AuthenticationType))
                {
                    var issued = properties.IssuedUtc ?? DateTimeOffset.UtcNow;
                    var expires = properties.ExpiresUtc ?? issued + options.ExpireTimeSpan;
                    Write(options, Protect(identity, properties.IsPersistent, issued, expires, options), properties.IsPersistent ? expires.UtcDateTime : (DateTime?)null);
                }
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var options in all.Where(o => authenticationTypes.Length == 0 || authenticationTypes.Contains(o.AuthenticationType)))
                if (http.Request.Cookies[options.CookieName] != null) Write(options, "", new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        }

        void Write(CookieAuthenticationOptions options, string value, DateTime? expires)
        {
            var cookie = new HttpCookie(options.CookieName, value) { HttpOnly = true, Path = "/", Secure = http.Request.IsSecureConnection };
            if (expires != null) cookie.Expires = expires.Value;
            http.Response.Cookies.Set(cookie);
        }

        static string Purpose(CookieAuthenticationOptions options) => "Microsoft.Owin.Security.Cookies:" + options.AuthenticationType;

        /// <summary>
        /// The cookie layout here is this stub's own and keeps only each claim's type and value, so
        /// value types, issuers and other property entries are lost; the real ticket format keeps
        /// all of them.
        /// </summary>
        internal static string Protect(ClaimsIdentity identity, bool persistent, DateTimeOffset issued, DateTimeOffset expires, CookieAuthenticationOptions options)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(identity.AuthenticationType);
                w.Write(persistent);
                w.Write(issued.UtcTicks);
                w.Write(expires.UtcTicks);
                var claims = identity.Claims.ToList();
                w.Write(claims.Count);
                foreach (var claim in claims) { w.Write(claim.Type); w.Write(claim.Value); }
            }
            return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(stream.ToArray(), Purpose(options)));
        }

        // Null when there is no cookie, or it was not written by this site, or it has expired.
        internal static Tuple<ClaimsIdentity, AuthenticationProperties> Read(string value, CookieAuthenticationOptions options)
        {
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                using (var r = new BinaryReader(new MemoryStream(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(value), Purpose(options)))))
                {
                    var type = r.ReadString();
                    var p = new AuthenticationProperties { IsPersistent = r.ReadBoolean(), IssuedUtc = new DateTimeOffset(r.ReadInt64(), TimeSpan.Zero), ExpiresUtc = new DateTimeOffset(r.ReadInt64(), TimeSpan.Zero) };
                    var claims = Enumerable.Range(0, r.ReadInt32()).Select(i => new Claim(r.ReadString(), r.ReadString())).ToList();
                    if (type != options.AuthenticationType || p.ExpiresUtc < DateTimeOffset.UtcNow) return null;
                    return Tuple.Create(new ClaimsIdentity(claims, type), p);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace System.Web
{
    using Microsoft.Owin;
    using Microsoft.Owin.Host.SystemWeb;

    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            if (!(context.Items[OwinContext.ItemKey] is IOwinContext owin))
                context.Items[OwinContext.ItemKey] = owin = new OwinContext(context, OwinHttpModule.App);
            return owin;
        }
    }
}
