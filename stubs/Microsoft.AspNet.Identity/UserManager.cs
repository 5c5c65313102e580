// Replaces Microsoft.AspNet.Identity.Core's UserManager (not served by the package registries): creates users
// through the configured validators, checks and changes passwords, keeps the security stamp, and builds the claims
// identity that the sign-in cookie carries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        internal const string SecurityStampClaimType = "AspNet.Identity.SecurityStamp";
        internal const string IdentityProviderClaimType = "http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider";

        public UserManager(IUserStore<TUser, TKey> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
            UserValidator = new UserValidator<TUser, TKey>(this);
        }

        protected internal IUserStore<TUser, TKey> Store { get; set; }
        public IPasswordHasher PasswordHasher { get; set; } = new PasswordHasher();
        public IIdentityValidator<TUser> UserValidator { get; set; }
        /// <summary>
        /// Starts null, so passwords are not checked unless a validator is assigned; Identity's
        /// UserManager starts with a minimum-length validator of six characters.
        /// </summary>
        public IIdentityValidator<string> PasswordValidator { get; set; }
        /// <summary>
        /// These three lockout settings are only held and nothing here reads them, whereas Identity
        /// enables lockout for new users in CreateAsync and counts failed access with them.
        /// </summary>
        public bool UserLockoutEnabledByDefault { get; set; }
        public TimeSpan DefaultAccountLockoutTimeSpan { get; set; } = TimeSpan.Zero;
        public int MaxFailedAccessAttemptsBeforeLockout { get; set; }
        public IIdentityMessageService EmailService { get; set; }
        public IIdentityMessageService SmsService { get; set; }
        public IUserTokenProvider<TUser, TKey> UserTokenProvider { get; set; }
        public IDictionary<string, IUserTokenProvider<TUser, TKey>> TwoFactorProviders { get; } = new Dictionary<string, IUserTokenProvider<TUser, TKey>>();
        public virtual bool SupportsUserSecurityStamp => Store is IUserSecurityStampStore<TUser, TKey>;

        public virtual void RegisterTwoFactorProvider(string twoFactorProvider, IUserTokenProvider<TUser, TKey> provider) => TwoFactorProviders[twoFactorProvider] = provider;

        internal TStore Need<TStore>() where TStore : class => Store as TStore ?? throw new NotSupportedException("The user store does not implement " + typeof(TStore).Name + ".");

        public virtual async Task<IdentityResult> CreateAsync(TUser user)
        {
            var result = await ValidateUser(user);
            if (!result.Succeeded) return result;
            await NewSecurityStamp(user);
            await Store.CreateAsync(user);
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            var result = await SetPassword(user, password);
            return result.Succeeded ? await CreateAsync(user) : result;
        }

        public virtual async Task<IdentityResult> UpdateAsync(TUser user)
        {
            var result = await ValidateUser(user);
            if (!result.Succeeded) return result;
            await Store.UpdateAsync(user);
            return IdentityResult.Success;
        }

        public virtual Task<TUser> FindByIdAsync(TKey userId) => Store.FindByIdAsync(userId);
        /// <summary>
        /// A null name is passed on to the store, and the UserStore here returns null for it, where
        /// Identity's UserManager throws ArgumentNullException.
        /// </summary>
        public virtual Task<TUser> FindByNameAsync(string userName) => Store.FindByNameAsync(userName);
        public virtual Task<TUser> FindByEmailAsync(string email) => Need<IUserEmailStore<TUser, TKey>>().FindByEmailAsync(email);

        public virtual async Task<bool> CheckPasswordAsync(TUser user, string password)
        {
            if (user == null) return false;
            var hash = await Need<IUserPasswordStore<TUser, TKey>>().GetPasswordHashAsync(user);
            return PasswordHasher.VerifyHashedPassword(hash, password) != PasswordVerificationResult.Failed;
        }

        public virtual async Task<IdentityResult> ChangePasswordAsync(TKey userId, string currentPassword, string newPassword)
        {
            var user = await FindExisting(userId);
            if (!await CheckPasswordAsync(user, currentPassword)) return IdentityResult.Failed("Incorrect password.");
            var result = await SetPassword(user, newPassword);
            return result.Succeeded ? await UpdateAsync(user) : result;
        }

        public virtual async Task<string> GetSecurityStampAsync(TKey userId)
            => await Need<IUserSecurityStampStore<TUser, TKey>>().GetSecurityStampAsync(await FindExisting(userId));

        public virtual async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            // Only the id, name, provider and security-stamp claims are added; Identity's default
            // claims factory also adds role claims and the user's stored claims when the store
            // supports them.
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, Convert.ToString(user.Id, CultureInfo.InvariantCulture), ClaimValueTypes.String));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName, ClaimValueTypes.String));
            identity.AddClaim(new Claim(IdentityProviderClaimType, "ASP.NET Identity", ClaimValueTypes.String));
            if (SupportsUserSecurityStamp)
            {
                var stamp = await Need<IUserSecurityStampStore<TUser, TKey>>().GetSecurityStampAsync(user);
                if (stamp != null) identity.AddClaim(new Claim(SecurityStampClaimType, stamp));
            }
            return identity;
        }

        async Task<TUser> FindExisting(TKey userId) => await FindByIdAsync(userId) ?? throw new InvalidOperationException("UserId not found.");

        Task<IdentityResult> ValidateUser(TUser user) => UserValidator == null ? Task.FromResult(IdentityResult.Success) : UserValidator.ValidateAsync(user);

        async Task<IdentityResult> SetPassword(TUser user, string password)
        {
            if (PasswordValidator != null)
            {
                var result = await PasswordValidator.ValidateAsync(password);
                if (!result.Succeeded) return result;
            }
            await Need<IUserPasswordStore<TUser, TKey>>().SetPasswordHashAsync(user, PasswordHasher.HashPassword(password));
            await NewSecurityStamp(user);
            return IdentityResult.Success;
        }

        Task NewSecurityStamp(TUser user)
            => SupportsUserSecurityStamp ? Need<IUserSecurityStampStore<TUser, TKey>>().SetSecurityStampAsync(user, Guid.NewGuid().ToString()) : Task.CompletedTask;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Store.Dispose();
        }
    }

    public class UserManager<TUser> : UserManager<TUser, string> where TUser : class, IUser<string>
    {
        public UserManager(IUserStore<TUser> store) : base(store) { }
    }
}
