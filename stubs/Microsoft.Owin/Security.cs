// Replaces Microsoft.Owin.Security and Microsoft.Owin.Security.Cookies (they need the Owin package, which the
// registries do not serve): the sign-in interface, the cookie options and the identity-validation hook that
// Startup configures. The cookie itself is read and written by Host.SystemWeb.cs.
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin.Security;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode { Active, Passive }

    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
        public DateTimeOffset? IssuedUtc { get; set; }
        public DateTimeOffset? ExpiresUtc { get; set; }
    }

    public interface IAuthenticationManager
    {
        void SignIn(params ClaimsIdentity[] identities);
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }
}

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        string cookieName;

        public string AuthenticationType { get; set; } = "Cookies";
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
        public string CookieName { get => cookieName ?? ".AspNet." + AuthenticationType; set => cookieName = value; }
        /// <summary>
        /// Only stored in this stub: nothing turns a 401 response into a redirect to this path, as
        /// the real cookie middleware does for an Active type.
        /// </summary>
        public PathString LoginPath { get; set; }
        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);
        public bool SlidingExpiration { get; set; } = true;
        public CookieAuthenticationProvider Provider { get; set; } = new CookieAuthenticationProvider();
    }

    public class CookieAuthenticationProvider
    {
        public Func<CookieValidateIdentityContext, Task> OnValidateIdentity { get; set; } = context => Task.CompletedTask;
        public virtual Task ValidateIdentity(CookieValidateIdentityContext context) => OnValidateIdentity(context);
    }

    public class CookieValidateIdentityContext
    {
        public CookieValidateIdentityContext(IOwinContext context, ClaimsIdentity identity, AuthenticationProperties properties, CookieAuthenticationOptions options)
        {
            OwinContext = context;
            Identity = identity;
            Properties = properties;
            Options = options;
        }

        public IOwinContext OwinContext { get; }
        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; }
        public CookieAuthenticationOptions Options { get; }
        public void RejectIdentity() => Identity = null;
    }
}
