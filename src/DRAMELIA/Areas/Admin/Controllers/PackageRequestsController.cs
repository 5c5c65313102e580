/*
 * Serves the admin-area list of package requests, letting in only admins and active staff who hold
 * the package permission. Index first resolves the signed-in user through getLoginUser, which maps
 * the identity's user id to an ApplicationUser row in the same database context. Depending on that
 * user's login type, it either redirects away or fills ViewBag flags that tell the view which
 * management sections to show. Only after a permitted branch does it load the requests. The shared
 * context lives as long as the controller and is released in Dispose.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public class PackageRequestsController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by the user lookup and the request query, so
        /// it must stay open until Dispose runs.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Admin/PackageRequests
        public ActionResult Index()
        {

            // Null here means either no signed-in identity or an id with no matching user row;
            // both lead to the login redirect.
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every section flag set to true, with no per-user permission check.
                if (loginUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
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
                else if (loginUser.LoginType == userType.staff)
                {
                    // Inactive staff are signed out before any permission is checked.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut","Account", new { area = "" });
                    }
                    // Because staff without this permission leave here, the PackageManagement flag
                    // set further down is always true whenever it is reached.
                    if (!loginUser.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Only permissions that are true set a flag; the rest stay unset in ViewBag,
                    // so the view reads them as null rather than false.
                    if (loginUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // Loads every package request without filtering by user.
            return View(db.PackageRequests.ToList());
        }

        private ApplicationUser getLoginUser()
        {
            // For an unauthenticated request there is no user id claim, so this is null and no
            // database lookup happens.
            var userID = User.Identity.GetUserId();
            if (userID != null)
            {
                var loginUser = db.Users.Find(userID);
                return loginUser;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit disposal releases the context.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
