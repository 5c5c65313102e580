/*
 * Serves the admin-area notifications page by loading every stored notification, newest first, for
 * signed-in admins and active staff. Index first resolves the signed-in account through
 * getLoginUser, then sets ViewBag entries for the layout's name, image and menu permissions before
 * querying. Admins get every menu flag, while staff get only the flags set on their account.
 * Anonymous users, inactive staff and other login types are redirected before any notification is
 * read. One database context serves both the user lookup and the query and is released in Dispose.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public class NotificationsController : Controller
    {
        /// <summary>
        /// Created once per controller instance and shared by getLoginUser and Index, so it must
        /// stay open until the list is materialised.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();
        // GET: Admin/Notifications
        public ActionResult Index()
        {
            // Null either when no one is signed in or when the identity's id has no matching user
            // row; both cases go to Login.
            var user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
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
                    // Inactive staff are signed out here, before any ViewBag entry or notification
                    // is loaded.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;

                    // Flags not granted are never assigned, so the view reads them as null rather
                    // than false.
                    if (user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (user.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (user.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff goes to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // Higher Id comes first; ToList on the next line runs the query while the context is
            // still open.
            var notifications = db.Notifications.OrderByDescending(p => p.Id);
            return View(notifications.ToList());
        }

        private ApplicationUser getLoginUser()
        {
            var userId = User.Identity.GetUserId();
            if (userId != null)
            {
                // Find looks in the context's tracked entities before querying by key, and returns
                // null when none matches.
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
                // The context is released only on an explicit dispose, not during finalisation.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
