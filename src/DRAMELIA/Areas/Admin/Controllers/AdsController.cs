using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    /// <summary>
    /// Lists ads for the admin area. Every request rebuilds the sidebar flags from the signed-in
    /// user's database row before running the query.
    /// </summary>
    public class AdsController : Controller
    {
        /// <summary>
        /// One context per controller instance, released in Dispose. The user lookup and the ad
        /// query share it.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Admin/Ads?status=true
        public ActionResult Index(bool status)
        {
            // status is a non-nullable bool, so a request without it fails parameter binding
            // before this runs. True lists active ads and false lists expired ones.
            var user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
                    // LoginType is set only for admins and stays unset for staff.
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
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
                else if (user.LoginType == userType.staff)
                {
                    if (user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    // Staff need AdManagement to see this list. The inactive check runs first, so
                    // a disabled account is logged out rather than sent home.
                    if (!user.AdManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    if (user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            if (status)
            {
                ViewBag.Title = "Active";
            }
            else
            {
                ViewBag.Title = "Expire";
            }
            // This is an exact match on IsActive, so each ad appears in exactly one of the two
            // lists.
            return View(db.Ads.Where(a => a.IsActive == status).ToList());
        }

        private ApplicationUser getLoginUser()
        {
            var userId = User.Identity.GetUserId();
            // With no authenticated identity this returns null, which Index turns into a redirect
            // to the login page.
            if (userId != null)
            {
                var user = db.Users.Find(userId);
                return user;
            }
            else
            {
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
