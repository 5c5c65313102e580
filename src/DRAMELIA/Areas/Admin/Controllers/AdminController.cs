/*
 * Builds the admin dashboard for the signed-in user in three steps: decide whether the user may
 * see it, set menu flags in ViewBag, then count database records into ViewBag for the view. A user
 * who is not signed in is sent to Login. Users who are neither admin nor staff are sent to Home,
 * and inactive staff are sent to LogOut, all before any query runs. Admins get every menu flag,
 * while staff get only the flags that match their own permission properties. Some counts cover
 * every record and others only records tied to the signed-in user's Id.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        // GET: Admin/Admin
        public ActionResult Index()
        {
            // A null result is treated as no signed-in user and leads to the redirect to Login at
            // the end of this if/else.
            ApplicationUser login_user = getLoginUser();

            if (login_user != null)
            {
                if (login_user.LoginType == userType.admin)
                {
                    // Only the admin branch sets LoginType and the InvoiceManagement and
                    // OfferRequestManagement flags; the other flags here can also be granted to
                    // staff.
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    ViewBag.AdManagement = true;
                    ViewBag.BlogsManagement = true;
                    ViewBag.CategoryManagement = true;
                    ViewBag.CustomerManagement = true;
                    ViewBag.InvoiceManagement = true;
                    ViewBag.OfferManagement = true;
                    ViewBag.OfferRequestManagement = true;
                    ViewBag.PackageManagement = true;
                    ViewBag.StaffManagement = true;
                    ViewBag.VendorManagement = true;
                }
                else if (login_user.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before any flag is set or any count runs, so
                    // the dashboard is never built for them.
                    if (login_user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Each flag is set only when its permission is true and is otherwise left
                    // unset, so the view reads null for it; for example, a staff user whose only
                    // true permission is BlogsManagement gets ViewBag.BlogsManagement and nothing
                    // else.
                    if (login_user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (login_user.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (login_user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (login_user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (login_user.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (login_user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (login_user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (login_user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any other login type, such as vendor or customer, goes to the public Home
                    // page, with area set to empty so the route leaves the Admin area.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // Each count below loads the matching rows into a list and tallies them in a loop,
            // storing the total in a ViewBag entry; offers are counted across all users, not only
            // the signed-in one.
            ICollection<Offers> offers = db.Offers.Where(p => p.IsActive == true).ToList();
            int offerCount = 0;

            foreach (var offer in offers)
            {
                offerCount = offerCount + 1;
            }
            ViewBag.Offer = offerCount;

            // Unlike offers, packages count only when their UserId matches the signed-in user.
            ICollection<Packages> packages = db.Packages.Where(p => p.IsActive == true && p.UserId == login_user.Id).ToList();
            int packageCount = 0;

            foreach (var package in packages)
            {
                packageCount = packageCount + 1;
            }
            ViewBag.Package = packageCount;

            // Active ads are counted from every user.
            ICollection<Ads> ads = db.Ads.Where(a => a.IsActive == true ).ToList();
            int adCount = 0;

            foreach (var ad in ads)
            {
                adCount = adCount + 1;
            }
            ViewBag.Ad = adCount;

            // A vendor package counts only if it is paid and its AssignBy is the signed-in user.
            ICollection<VendorPackages> vendorPackages = db.VendorPackages.Where(u => u.IsPaid == true && u.AssignBy == login_user.Id).ToList();
            int vendorPackageCount = 0;

            foreach (var vendorPackage in vendorPackages)
            {
                vendorPackageCount = vendorPackageCount + 1;
            }
            ViewBag.VendorPackage = vendorPackageCount;

            // Paid offer metas are counted from everyone, with no owner filter.
            ICollection<OfferMeta> offerMetas = db.OfferMetas.Where(u => u.Paid == true).ToList();
            int offerMetaCount = 0;

            foreach (var meta in offerMetas)
            {
                offerMetaCount = offerMetaCount + 1;
            }
            ViewBag.OfferMeta = offerMetaCount;

            // Blogs are limited to active ones owned by the signed-in user.
            ICollection<Blog> blogs = db.Blogs.Where(u => u.IsActive == true && u.UserId == login_user.Id).ToList();
            int blogCount = 0;

            foreach (var blog in blogs)
            {
                blogCount = blogCount + 1;
            }
            ViewBag.Blog = blogCount;

            // Vendor and staff counts include only active accounts whose CreatedBy is this user,
            // while the customer count counts every active customer.
            List<ApplicationUser> vendors = db.Users.Where(u => u.LoginType == userType.vendor && u.IsActive == true && u.CreatedBy == login_user.Id).ToList();
            int vendorCount = 0;

            foreach (var vendor in vendors)
            {
                vendorCount = vendorCount + 1;
            }
            ViewBag.Vendor = vendorCount;

            List<ApplicationUser> customers = db.Users.Where(u => u.LoginType == userType.customer && u.IsActive == true).ToList();
            int customerCount = 0;

            foreach (var customer in customers)
            {
                customerCount = customerCount + 1;
            }
            ViewBag.Customer = customerCount;

            List<ApplicationUser> staffs = db.Users.Where(u => u.LoginType == userType.staff && u.IsActive == true && u.CreatedBy == login_user.Id).ToList();
            int staffCount = 0;

            foreach (var staff in staffs)
            {
                staffCount = staffCount + 1;
            }
            ViewBag.Staff = staffCount;

            // Subcategories and banners are counted with no active or owner filter; the
            // subcategory total is stored as ViewBag.Category.
            ICollection<OfferSubCategory> subCategories = db.OfferSubCategories.ToList();
            int categoryCount = 0;

            foreach (var subCategory in subCategories)
            {
                categoryCount = categoryCount + 1;
            }
            ViewBag.Category = categoryCount;

            ICollection<Banner> banners = db.Banners.ToList();
            int bannerCount = 0;

            foreach (var banner in banners)
            {
                bannerCount = bannerCount + 1;
            }
            ViewBag.Banners = bannerCount;

            // The default view reads the menu flags and counts set above.
            return View();
        }
    }
}
