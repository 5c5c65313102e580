/*
 * Marks one banner as active from an admin POST. The action first finds the signed-in user through
 * getLoginUser and routes by login type. Admins and active staff continue, inactive staff are sent
 * to log out, other types go to the public home page, and anonymous callers go to login. Only
 * after that gate is the id checked. The banner is then loaded, flagged active, timestamped and
 * saved, and the result reaches the Index listing through TempData.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Admin;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using System.Web.Helpers;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.SignalR;
using DRAMELIA.Hubs;
using Rotativa;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        /// <summary>
        /// Returns null when the request has no identity user id, so callers treat null as "not
        /// signed in". An id that Find cannot match also yields null.
        /// </summary>
        private ApplicationUser getLoginUser()
        {
            string currentuserId = User.Identity.GetUserId();
            if (currentuserId != null)
            {
                ApplicationUser user = db.Users.Find(currentuserId);
                return user;
            }
            return null;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActiveBanner(int? id)
        {
            ApplicationUser loginUser = getLoginUser();

            if (loginUser != null)
            {
                // Admins get every menu flag set to true, whatever their per-flag fields hold.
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

                    // A deactivated staff account is ended here, before any banner is touched.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Staff get only the flags they hold, and flags left unset stay null in
                    // ViewBag. The invoice and offer-request flags are never set on this path.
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

            // The id is checked only after the role gate, so an anonymous caller with no id still
            // gets the login redirect rather than a 400.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Banner banner = db.Banners.Find(id);
            if (banner == null)
            {
                return HttpNotFound();
            }

            banner.IsActive = true;
            banner.UpdatedAt = GetCurrentTime();
            // Setting the state to Modified marks every property as changed, so SaveChanges writes
            // all of the banner's columns.
            db.Entry(banner).State = EntityState.Modified;
            db.SaveChanges();
            // TempData survives the redirect, so the Index action can read the activation result
            // on the next request; active=true is passed to it as a route value.
            TempData["bannerActivation"] = "success";
            return RedirectToAction("Index", new { active = true });
        }
    }
}
