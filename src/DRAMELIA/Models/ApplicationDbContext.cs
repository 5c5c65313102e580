/*
 * Entity Framework context that adds the site's offer, package, ad, chat, notification and content
 * tables to the ASP.NET Identity user and role tables. It connects through the name
 * ApplicationDbCon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Web;
using Microsoft.AspNet.Identity.EntityFramework;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Package;
using DRAMELIA.Models.ViewModel;



namespace DRAMELIA.Models
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base("ApplicationDbCon", throwIfV1Schema: false)
        {

        }
        /// <summary>
        /// Startup registers this factory with CreatePerOwinContext, and every call returns a new
        /// context.
        /// </summary>
        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }

        public virtual DbSet<Blog> Blogs { get; set; }
        public virtual DbSet<Offers> Offers { get; set; }
        public virtual DbSet<OfferCategory> OfferCategories { get; set; }
        public virtual DbSet<OfferMeta> OfferMetas { get; set; }
        public virtual DbSet<OfferSubCategory> OfferSubCategories { get; set; }
        public virtual DbSet<Packages> Packages { get; set; }
        public virtual DbSet<VendorPackages> VendorPackages { get; set; }
        public virtual DbSet<Ads> Ads { get; set; }
        public virtual DbSet<Cart> Carts { get; set; }
        public virtual DbSet<PackageRequest> PackageRequests { get; set; }
        public virtual DbSet<VendorRating> VendorRatings { get; set; }

        public virtual DbSet<Banner> Banners { get; set; }
        public virtual DbSet<Notifications> Notifications { get; set; }
        public virtual DbSet<Messages> Messages  { get; set; }
        public virtual DbSet<Chat> Chats  { get; set; }
        public virtual DbSet<OfferViews> OfferViews  { get; set; }
        public virtual DbSet<SliderText> SliderTexts { get; set; }
        /// <summary>
        /// Entity Framework does not map this property because it is not a DbSet, so only code in
        /// this assembly can fill it.
        /// </summary>
        public IEnumerable ApplicationUsers { get; internal set; }
        public DbSet<VendorEmployeeVM> VendorEmployeeVMs { get; set; }
        public DbSet<SpalshScreen> SpalshScreens { get; set; }
    }
}
