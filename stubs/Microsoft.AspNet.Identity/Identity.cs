// Replaces Microsoft.AspNet.Identity.Core (not served by the package registries): users and stores, results,
// validators, the password hasher (Identity's v2 hash format, so scripts can write users), claims helpers and the
// pieces IdentityConfig only configures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }
        string UserName { get; set; }
    }

    public interface IUser : IUser<string> { }

    /// <summary>
    /// Lacks DeleteAsync, which Identity's IUserStore declares.
    /// </summary>
    public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class, IUser<TKey>
    {
        Task CreateAsync(TUser user);
        Task UpdateAsync(TUser user);
        Task<TUser> FindByIdAsync(TKey userId);
        Task<TUser> FindByNameAsync(string userName);
    }

    public interface IUserStore<TUser> : IUserStore<TUser, string> where TUser : class, IUser<string> { }

    /// <summary>
    /// Lacks HasPasswordAsync, which Identity declares on this interface.
    /// </summary>
    public interface IUserPasswordStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task SetPasswordHashAsync(TUser user, string passwordHash);
        Task<string> GetPasswordHashAsync(TUser user);
    }

    public interface IUserSecurityStampStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task SetSecurityStampAsync(TUser user, string stamp);
        Task<string> GetSecurityStampAsync(TUser user);
    }

    /// <summary>
    /// Lacks SetEmailAsync, GetEmailConfirmedAsync and SetEmailConfirmedAsync, which Identity
    /// declares on this interface.
    /// </summary>
    public interface IUserEmailStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task<string> GetEmailAsync(TUser user);
        Task<TUser> FindByEmailAsync(string email);
    }

    public class IdentityResult
    {
        /// <summary>
        /// A null errors array stays null here, while Identity puts a default error message in its
        /// place.
        /// </summary>
        public IdentityResult(params string[] errors) : this(false, errors) { }

        IdentityResult(bool succeeded, string[] errors)
        {
            Succeeded = succeeded;
            Errors = errors;
        }

        public bool Succeeded { get; }
        public IEnumerable<string> Errors { get; }
        public static IdentityResult Success { get; } = new IdentityResult(true, new string[0]);
        public static IdentityResult Failed(params string[] errors) => new IdentityResult(errors);
    }

    public interface IIdentityValidator<in T>
    {
        Task<IdentityResult> ValidateAsync(T item);
    }

    public class UserValidator<TUser, TKey> : IIdentityValidator<TUser> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public UserValidator(UserManager<TUser, TKey> manager)
        {
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        UserManager<TUser, TKey> Manager { get; }
        public bool AllowOnlyAlphanumericUserNames { get; set; } = true;
        public bool RequireUniqueEmail { get; set; }

        public virtual async Task<IdentityResult> ValidateAsync(TUser item)
        {
            var errors = new List<string>();
            var name = item.UserName;
            if (string.IsNullOrWhiteSpace(name)) errors.Add("Name cannot be null or empty.");
            else if (AllowOnlyAlphanumericUserNames && !Regex.IsMatch(name, @"^[A-Za-z0-9@_\.]+$")) errors.Add("User name " + name + " is invalid, can only contain letters or digits.");
            else if (IsOther(await Manager.FindByNameAsync(name), item)) errors.Add("Name " + name + " is already taken.");
            if (RequireUniqueEmail)
            {
                var email = await Manager.Need<IUserEmailStore<TUser, TKey>>().GetEmailAsync(item);
                if (string.IsNullOrWhiteSpace(email)) errors.Add("Email cannot be null or empty.");
                else if (!IsEmail(email)) errors.Add("Email '" + email + "' is invalid.");
                else if (IsOther(await Manager.FindByEmailAsync(email), item)) errors.Add("Email '" + email + "' is already taken.");
            }
            return errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(errors.ToArray());
        }

        static bool IsOther(TUser owner, TUser item) => owner != null && !EqualityComparer<TKey>.Default.Equals(owner.Id, item.Id);

        static bool IsEmail(string email)
        {
            try { return new MailAddress(email) != null; }
            catch (FormatException) { return false; }
        }
    }

    public class UserValidator<TUser> : UserValidator<TUser, string> where TUser : class, IUser<string>
    {
        public UserValidator(UserManager<TUser, string> manager) : base(manager) { }
    }

    public class PasswordValidator : IIdentityValidator<string>
    {
        public int RequiredLength { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }

        public virtual Task<IdentityResult> ValidateAsync(string item)
        {
            // A null password is checked as the empty string, where Identity throws
            // ArgumentNullException.
            item = item ?? "";
            var errors = new List<string>();
            if (item.Length < RequiredLength) errors.Add("Passwords must be at least " + RequiredLength + " characters.");
            // char.IsLetterOrDigit counts any Unicode letter or digit, so "pässword" has no
            // non-letter here and fails; Identity counts only ASCII letters and digits, so there
            // the ä meets this rule.
            if (RequireNonLetterOrDigit && item.All(char.IsLetterOrDigit)) errors.Add("Passwords must have at least one non letter or digit character.");
            if (RequireDigit && !item.Any(c => c >= '0' && c <= '9')) errors.Add("Passwords must have at least one digit ('0'-'9').");
            if (RequireLowercase && !item.Any(c => c >= 'a' && c <= 'z')) errors.Add("Passwords must have at least one lowercase ('a'-'z').");
            if (RequireUppercase && !item.Any(c => c >= 'A' && c <= 'Z')) errors.Add("Passwords must have at least one uppercase ('A'-'Z').");
            return Task.FromResult(errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(string.Join(" ", errors)));
        }
    }

    public enum PasswordVerificationResult { Failed, Success, SuccessRehashNeeded }

    public interface IPasswordHasher
    {
        string HashPassword(string password);
        PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword);
    }

    // Identity v2 format: base64 of [0x00][16-byte salt][32-byte PBKDF2-HMAC-SHA1 subkey, 1000 iterations, UTF-8 password].
    public class PasswordHasher : IPasswordHasher
    {
        public virtual string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            using (var kdf = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                var bytes = new byte[49];
                Buffer.BlockCopy(kdf.Salt, 0, bytes, 1, 16);
                Buffer.BlockCopy(kdf.GetBytes(32), 0, bytes, 17, 32);
                return Convert.ToBase64String(bytes);
            }
        }

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null) return PasswordVerificationResult.Failed;
            byte[] bytes;
            try { bytes = Convert.FromBase64String(hashedPassword); }
            catch (FormatException) { return PasswordVerificationResult.Failed; }
            if (bytes.Length != 49 || bytes[0] != 0) return PasswordVerificationResult.Failed;
            byte[] subkey;
            using (var kdf = new Rfc2898DeriveBytes(providedPassword, bytes.Skip(1).Take(16).ToArray(), 1000)) subkey = kdf.GetBytes(32);
            var diff = 0;
            for (var i = 0; i < 32; i++) diff |= subkey[i] ^ bytes[17 + i];
            return diff == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
        public const string ExternalCookie = "ExternalCookie";
        public const string TwoFactorCookie = "TwoFactorCookie";
        public const string TwoFactorRememberBrowserCookie = "TwoFactorRememberBrowser";
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null here, where Identity throws ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity) => (identity as ClaimsIdentity).FindFirstValue(ClaimTypes.NameIdentifier);
        public static string FindFirstValue(this ClaimsIdentity identity, string claimType) => identity?.FindFirst(claimType)?.Value;
    }

    public class IdentityMessage
    {
        public string Destination { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }

    // The token providers are only configured by the site (nothing asks for a token), so they hold their settings.
    public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> { }

    public class PhoneNumberTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public string MessageFormat { get; set; }
    }

    public class EmailTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public string Subject { get; set; }
        public string BodyFormat { get; set; }
    }
}
