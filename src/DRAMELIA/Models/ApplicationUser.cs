using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Security.Claims;
using System.Threading.Tasks;
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models.Package;

namespace DRAMELIA.Models
{
    // You can add profile data for the user by adding more properties to your User class, please visit https://go.microsoft.com/fwlink/?LinkID=317594 to learn more.
    public class ApplicationUser : IdentityUser
    {
        /// <summary>
        /// Startup's security stamp validator also calls this when it rebuilds the cookie identity,
        /// so claims added here appear on sign-in and on every refresh.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);
            return userIdentity;
        }

        public userType LoginType { get; set; }   

        public string DisplayName { get; set; }
        public string Address { get; set; }
        public string ImageUrl { get; set; }
        public bool IsActive { get; set; }
        public VendorVM.VendorLevel Level { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Null until the user is first updated; CreatedAt always holds a value.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }

        // Properties for Vendor
        public virtual ICollection<VendorPackages> VendorPackagesProxyList { get; set; }

        /// <summary>
        /// Each flag allows one admin area on its own, and all of them default to false.
        /// </summary>
        public bool AdManagement { get; set; }
        public bool OfferManagement { get; set; }
        public bool VendorManagement { get; set; }
        public bool PackageManagement { get; set; }
        public bool CategoryManagement { get; set; }
        public bool BlogsManagement { get; set; }
        public bool CustomerManagement { get; set; }
        public bool StaffManagement { get; set; }

    }
}
