/*
 * Handles an admin request to block an offer and provides the helpers it relies on. Block loads
 * the signed-in user through getLoginUser and checks their role: admins get every menu flag in
 * ViewBag, staff must be active and hold offer rights, and anyone else is redirected. It then
 * marks the offer inactive and stamps it with GetCurrentTime. One database context per controller
 * instance is shared by these methods and released in Dispose.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System;
using System.Data;
using System.Data.Entity;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        /// <summary>
        /// Blocking sets the offer's IsActive flag to false instead of deleting the row, so a
        /// blocked offer stays in the database.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Block(int? id)
        {
            // A null user means no identity id was found, and the request is redirected to Login.
            ApplicationUser currentuser = getLoginUser();
            if (currentuser != null)
            {
                if (currentuser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = currentuser.DisplayName;
                    ViewBag.Image = currentuser.ImageUrl;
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
                else if (currentuser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before their permissions are checked.
                    if (currentuser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without offer rights go home, and the flags below are set only where
                    // the user's own flag is true, so the menu shows just the sections that staff
                    // user holds.
                    if (!currentuser.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = currentuser.DisplayName;
                    ViewBag.Image = currentuser.ImageUrl;
                    if (currentuser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (currentuser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (currentuser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (currentuser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (currentuser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (currentuser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (currentuser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (currentuser.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // The id is checked only after the login checks, so a signed-out caller is redirected
            // rather than getting a 400.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Offers offer = db.Offers.Find(id);
            if (offer == null)
            {
                return HttpNotFound();
            }
            offer.IsActive = false;
            offer.UpdatedAt = GetCurrentTime();
            // Marking the entry as Modified makes SaveChanges write the changed fields.
            db.Entry(offer).State = EntityState.Modified;
            db.SaveChanges();
            // TempData survives the redirect, so Index can show the result once and then open the
            // list of inactive offers.
            TempData["offerBlock"] = "success";
            return RedirectToAction("Index", new { active = false });
        }
        /// <summary>
        /// This context is shared by Block and getLoginUser, so the user and the offer are loaded
        /// through the same instance.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            // Converts server-local time to Pakistan Standard Time, which is UTC+5; for example, a
            // server on UTC at 10:00 returns 15:00.
            DateTime pstTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return pstTime;
        }
        private ApplicationUser getLoginUser()
        {
            // GetUserId returns null for an unauthenticated request, so the database is queried
            // only when someone is signed in.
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
            // The context is disposed only on an explicit dispose, not during finalization.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
