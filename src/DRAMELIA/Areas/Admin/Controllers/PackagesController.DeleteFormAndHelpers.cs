/*
 * Handles the GET step of deleting a package: it checks the signed-in user, sets ViewBag flags
 * that decide which admin menu sections show, and then renders the package in the Delete view.
 * getLoginUser turns the request identity into an ApplicationUser through the controller's single
 * db context. The Delete action and the user lookup share that context, and Dispose releases it.
 * GetCurrentTime converts server local time to Pakistan Standard Time.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data.Entity;
using System.Net;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        // GET: /Admin/Packages/Delete/5
        public ActionResult Delete(int? id)
        {
            // Null when the request carries no user id, which sends the caller to the login page
            // below.
            ApplicationUser loginUser = getLoginUser();
            #region Login User
            if (loginUser != null)
            {
                if (loginUser.LoginType == userType.admin)
                {
                    #region Admin
                    // Admins get every management flag, including Invoice and OfferRequest.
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
                    #endregion
                }
                else if(loginUser.LoginType == userType.staff)
                {
                    #region Staff
                    // Inactive staff are logged out before any permission is checked.
                    if(loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without package permission are sent home, so the rest of this branch
                    // runs only for package managers.
                    if (!loginUser.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    // Staff get only the flags for permissions they hold, and unset flags stay
                    // null. The Invoice and OfferRequest flags are not set on this path.
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    
                    if (loginUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }

                    if (loginUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (loginUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (loginUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (loginUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    // Always true here, because the check above has already returned otherwise.
                    if (loginUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (loginUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (loginUser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                    #endregion
                }

                else
                {
                    // Any login type other than admin or staff is sent home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            #endregion Login User

            // The id is validated only after the access checks, so an unauthorized caller is
            // redirected even when the id is missing.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the package up by primary key, and an unknown id yields a 404.
            Packages packages = db.Packages.Find(id);
            if (packages == null)
            {
                return HttpNotFound();
            }
            return View(packages);
        }

        /// <summary>
        /// One context per controller instance, shared by the action and getLoginUser and released
        /// in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            // Uses Windows time zone ids and throws TimeZoneNotFoundException if the id is absent.
            // For example, a UTC server at 10:00 returns 15:00, since Pakistan time is UTC+5.
            DateTime pstTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return pstTime;
        }
        private ApplicationUser getLoginUser()
        {
            // GetUserId gives null for anonymous requests, which makes this method return null.
            string currentuserId = User.Identity.GetUserId();
            if (currentuserId != null)
            {
                ApplicationUser user = db.Users.Find(currentuserId);
                return user;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The shared context is released only on explicit disposal, not during
                // finalization.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
