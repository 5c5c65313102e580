// Replaces Microsoft.AspNet.Identity.Owin (not served by the package registries): the sign-in manager, the
// per-request lookups on IOwinContext, the factory options and the security-stamp check run on each cookie.
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
        // Null here: the host offers no data-protection provider.
        public IDataProtectionProvider DataProtectionProvider { get; set; }
    }

    public static class OwinContextExtensions
    {
        internal static string Key(Type type) => "AspNet.Identity.Owin:" + type.AssemblyQualifiedName;

        public static T Get<T>(this IOwinContext context) => context.Get<T>(Key(typeof(T)));
        public static TManager GetUserManager<TManager>(this IOwinContext context) => context.Get<TManager>();
    }

    // Only configured by the site: it holds the protector it is given.
    public class DataProtectorTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public DataProtectorTokenProvider(IDataProtector protector)
        {
            Protector = protector ?? throw new ArgumentNullException(nameof(protector));
        }

        public IDataProtector Protector { get; }
    }

    public enum SignInStatus { Success, Failure }

    public class SignInManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public SignInManager(UserManager<TUser, TKey> userManager, IAuthenticationManager authenticationManager)
        {
            UserManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            AuthenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
        }

        public string AuthenticationType { get; set; } = DefaultAuthenticationTypes.ApplicationCookie;
        public UserManager<TUser, TKey> UserManager { get; set; }
        public IAuthenticationManager AuthenticationManager { get; set; }

        public virtual Task<ClaimsIdentity> CreateUserIdentityAsync(TUser user) => UserManager.CreateIdentityAsync(user, AuthenticationType);

        /// <summary>
        /// The rememberBrowser argument is ignored in this stub, unlike ASP.NET Identity, which
        /// also signs in a remember-browser identity when it is true and two-factor is enabled.
        /// </summary>
        public virtual async Task SignInAsync(TUser user, bool isPersistent, bool rememberBrowser)
        {
            var identity = await CreateUserIdentityAsync(user);
            AuthenticationManager.SignOut(DefaultAuthenticationTypes.ExternalCookie, DefaultAuthenticationTypes.TwoFactorCookie);
            AuthenticationManager.SignIn(new AuthenticationProperties { IsPersistent = isPersistent }, identity);
        }

        // The site has no two-factor step and signs in with shouldLockout false, so only Success and Failure are returned.
        public virtual async Task<SignInStatus> PasswordSignInAsync(string userName, string password, bool isPersistent, bool shouldLockout)
        {
            var user = await UserManager.FindByNameAsync(userName);
            if (!await UserManager.CheckPasswordAsync(user, password)) return SignInStatus.Failure;
            await SignInAsync(user, isPersistent, false);
            return SignInStatus.Success;
        }

        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public static class SecurityStampValidator
    {
        // After validateInterval since the cookie was issued: reject it if the user is gone or the stamp changed,
        // else issue a fresh cookie with the regenerated identity.
        public static Func<CookieValidateIdentityContext, Task> OnValidateIdentity<TManager, TUser>(TimeSpan validateInterval, Func<TManager, TUser, Task<ClaimsIdentity>> regenerateIdentity)
            where TManager : UserManager<TUser, string> where TUser : class, IUser<string>
        {
            return async context =>
            {
                var issued = context.Properties.IssuedUtc;
                if (issued != null && DateTimeOffset.UtcNow - issued.Value <= validateInterval) return;
                var manager = context.OwinContext.GetUserManager<TManager>();
                var userId = context.Identity.GetUserId();
                if (manager == null || userId == null) return;
                var user = await manager.FindByIdAsync(userId);
                if (user != null && context.Identity.FindFirstValue(UserManager<TUser, string>.SecurityStampClaimType) == await manager.GetSecurityStampAsync(userId))
                {
                    var identity = await regenerateIdentity(manager, user);
                    if (identity == null) return;
                    context.Properties.IssuedUtc = null;
                    context.Properties.ExpiresUtc = null;
                    context.OwinContext.Authentication.SignIn(context.Properties, identity);
                }
                else
                {
                    context.RejectIdentity();
                    context.OwinContext.Authentication.SignOut(context.Options.AuthenticationType);
                }
            };
        }
    }
}
