// Replaces the IAppBuilder extensions of Microsoft.AspNet.Identity.Owin and Microsoft.Owin.Security.Cookies (not
// usable: they need the Owin package, which the registries do not serve). They record, in IAppBuilder.Properties,
// the per-request factories and the cookie options that the host (Microsoft.Owin.Host.SystemWeb) then applies.
using System;
using System.Collections.Generic;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;

namespace Owin
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
            => app.CreatePerOwinContext<T>((options, context) => createCallback());

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
        {
            var options = new IdentityFactoryOptions<T>();
            app.Factories()[OwinContextExtensions.Key(typeof(T))] = context => createCallback(options, context);
            return app;
        }

        /// <summary>
        /// Unlike the real extension, this one does not make the type the app's default sign-in-as
        /// type; the cookie name still comes out as ".AspNet." plus the type, through the options
        /// default.
        /// </summary>
        public static void UseExternalSignInCookie(this IAppBuilder app, string externalAuthenticationType)
            => app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = externalAuthenticationType, AuthenticationMode = AuthenticationMode.Passive, ExpireTimeSpan = TimeSpan.FromMinutes(5) });

        public static void UseTwoFactorSignInCookie(this IAppBuilder app, string authenticationType, TimeSpan expires)
            => app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = authenticationType, AuthenticationMode = AuthenticationMode.Passive, ExpireTimeSpan = expires });

        public static void UseTwoFactorRememberBrowserCookie(this IAppBuilder app, string authenticationType)
            => app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = authenticationType, AuthenticationMode = AuthenticationMode.Passive });
    }

    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            app.CookieOptions().Add(options);
            return app;
        }
    }

    // What the extensions above record; read by the host for every request.
    static class AppBuilderState
    {
        internal static Dictionary<string, Func<IOwinContext, object>> Factories(this IAppBuilder app) => app.Get<Dictionary<string, Func<IOwinContext, object>>>("stubs.PerOwinContext");
        internal static List<CookieAuthenticationOptions> CookieOptions(this IAppBuilder app) => app.Get<List<CookieAuthenticationOptions>>("stubs.CookieAuthentication");

        static T Get<T>(this IAppBuilder app, string key) where T : new()
        {
            if (!app.Properties.TryGetValue(key, out var value)) app.Properties[key] = value = new T();
            return (T)value;
        }
    }
}
