// Replaces Microsoft.AspNet.Identity.EntityFramework (not served by the package registries): the user entity with
// the AspNetUsers columns, the DbContext base that maps it, and the Entity Framework user store.
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// Has only the AspNetUsers columns listed here; Identity's IdentityUser also carries the
    /// lockout fields, the access-failed count and the role, claim and login collections.
    /// </summary>
    public class IdentityUser : IUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual bool EmailConfirmed { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string SecurityStamp { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual bool PhoneNumberConfirmed { get; set; }
        public virtual bool TwoFactorEnabled { get; set; }
    }

    // Named by the site only in a using alias; roles are not part of its model.
    public class IdentityRole { }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        // throwIfV1Schema: no database here has the Identity 1 schema, so there is nothing to check.
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema) : base(nameOrConnectionString) { }

        public virtual IDbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Only the user table is mapped, and UserName gets no unique index, unlike Identity,
            // which also maps the role, claim and login tables and indexes UserName as unique.
            var user = modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            user.Property(u => u.UserName).IsRequired().HasMaxLength(256);
            user.Property(u => u.Email).HasMaxLength(256);
        }
    }

    public class UserStore<TUser> : IUserStore<TUser>, IUserPasswordStore<TUser, string>, IUserSecurityStampStore<TUser, string>,
        IUserEmailStore<TUser, string> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public DbContext Context { get; }
        DbSet<TUser> Users => Context.Set<TUser>();

        public Task CreateAsync(TUser user)
        {
            Users.Add(user);
            Context.SaveChanges();
            return Task.CompletedTask;
        }

        public Task UpdateAsync(TUser user)
        {
            Context.Entry(user).State = EntityState.Modified;
            Context.SaveChanges();
            return Task.CompletedTask;
        }

        public Task<TUser> FindByIdAsync(string userId) => Task.FromResult(Users.Find(userId));

        // Case-insensitive, as the names and e-mails were under SQL Server's default collation.
        public Task<TUser> FindByNameAsync(string userName)
        {
            var name = userName?.ToLower();
            return Task.FromResult(name == null ? null : Users.FirstOrDefault(u => u.UserName.ToLower() == name));
        }

        public Task<TUser> FindByEmailAsync(string email)
        {
            var address = email?.ToLower();
            return Task.FromResult(address == null ? null : Users.FirstOrDefault(u => u.Email.ToLower() == address));
        }

        public Task<string> GetEmailAsync(TUser user) => Task.FromResult(user.Email);
        public Task<string> GetPasswordHashAsync(TUser user) => Task.FromResult(user.PasswordHash);
        public Task<string> GetSecurityStampAsync(TUser user) => Task.FromResult(user.SecurityStamp);

        public Task SetPasswordHashAsync(TUser user, string passwordHash) => Done(() => user.PasswordHash = passwordHash);
        public Task SetSecurityStampAsync(TUser user, string stamp) => Done(() => user.SecurityStamp = stamp);

        static Task Done(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }
}
