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
            // Everything below depends on this user; null means no one is signed in, handled by
            // the redirect to Login further down.
            ApplicationUser login_user = getLoginUser();

            if (login_user != null)
            {
                // Administrators get every dashboard section; staff only the ones their own flags
                // grant, and any other login type is sent back to the public home page.
                if (login_user.LoginType == userType.admin)
                {
                    // Only the admin branch sets LoginType, so for staff the view sees it unset.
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
                    // A deactivated staff account is logged out here instead of being shown the
                    // dashboard, even though its session is still signed in.
                    if (login_user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Flags the staff member lacks are left unset rather than set to false, so the
                    // view has to treat a missing ViewBag value as not allowed.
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
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // Each count loads every matching row into memory and then counts it; a count of zero
            // simply means no row matched.
            ICollection<Offers> offers = new List<Offers>();
            offers = db.Offers.Where(p => p.IsActive == true).ToList();
            int i = 0;

            foreach (var sd in offers)
            {
                i = i + 1;
            }
            ViewBag.Offer = i;


            ICollection<Packages> packages = new List<Packages>();
            // Packages, vendor packages, blogs, vendors and staff are counted only for records
            // tied to the signed-in user, while offers, ads, paid offer requests, customers,
            // categories and banners are site-wide totals.
            packages = db.Packages.Where(p => p.IsActive == true && p.UserId == login_user.Id).ToList();
            int j = 0;

            foreach (var asd in packages)
            {
                j = j + 1;
            }
            ViewBag.Package = j;

            ICollection<Ads> Ads = new List<Ads>();
            Ads = db.Ads.Where(a => a.IsActive == true ).ToList();
            int k = 0;

            foreach (var a in Ads)
            {
                k = k + 1;
            }
            ViewBag.Ad = k;

            ICollection<VendorPackages> vendorPackages = new List<VendorPackages>();
            // Vendor packages are matched on the one who assigned them, not on an owner, so a user
            // who assigned none sees zero even if paid packages exist.
            vendorPackages = db.VendorPackages.Where(u => u.IsPaid == true && u.AssignBy == login_user.Id).ToList();
            int l = 0;

            foreach (var sa in vendorPackages)
            {
                l = l + 1;
            }
            ViewBag.VendorPackage = l;


            ICollection<OfferMeta> offerMeta = new List<OfferMeta>();
            offerMeta = db.OfferMetas.Where(u => u.Paid == true).ToList();
            int aq = 0;

            foreach (var dd in offerMeta)
            {
                aq = aq + 1;
            }
            ViewBag.OfferMeta = aq;

            ICollection<Blog> blogs = new List<Blog>();
            blogs = db.Blogs.Where(u => u.IsActive == true && u.UserId == login_user.Id).ToList();
            int q = 0;

            foreach (var df in blogs)
            {
                q = q + 1;
            }
            ViewBag.Blog = q;

            List<ApplicationUser> users = new List<ApplicationUser>();
            // Vendors and staff count only active accounts that this user created; accounts made
            // by another administrator are left out.
            users = db.Users.Where(u => u.LoginType == userType.vendor && u.IsActive == true && u.CreatedBy == login_user.Id).ToList();
            int w = 0;

            foreach (var dg in users)
            {
                w = w + 1;
            }
            ViewBag.Vendor = w;

            List<ApplicationUser> customers = new List<ApplicationUser>();
            customers = db.Users.Where(u => u.LoginType == userType.customer && u.IsActive == true).ToList();
            int e = 0;

            foreach (var dh in customers)
            {
                e = e + 1;
            }
            ViewBag.Customer = e;

            List<ApplicationUser> staffs = new List<ApplicationUser>();
            staffs = db.Users.Where(u => u.LoginType == userType.staff && u.IsActive == true && u.CreatedBy == login_user.Id).ToList();
            int r = 0;

            foreach (var dj in staffs)
            {
                r = r + 1;
            }
            ViewBag.Staff = r;

            // Categories here means offer subcategories, counted in full with no active filter.
            ICollection<OfferSubCategory> category = new List<OfferSubCategory>();
            category = db.OfferSubCategories.ToList();
            int t = 0;

            foreach (var dl in category)
            {
                t = t + 1;
            }
            ViewBag.Category = t;

            ICollection<Banner> banners = new List<Banner>();
            // Banners are counted with no active filter, so inactive ones are included in the
            // total.
            banners = db.Banners.ToList();
            int z = 0;

            foreach (var dn in banners)
            {
                z = z + 1;
            }
            ViewBag.Banners = z;

            return View();
        }
    }
}
