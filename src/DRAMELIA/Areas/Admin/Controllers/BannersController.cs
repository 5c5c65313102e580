/*
 * Serves the admin-area list of banners. It first checks the logged-in user and redirects anyone
 * who is not logged in, is neither admin nor staff, or is inactive staff. For the rest it fills
 * ViewBag with the menu sections the user may see, a page title for the active or blocked list,
 * and one-time success notices passed in TempData from earlier requests. Last, it returns the
 * banners that match the requested state and belong to that user; the query runs only after every
 * redirect check has passed.
 */
#pragma warning disable 1591

namespace DRAMELIA.Areas.Admin.Controllers
{
    using Microsoft.AspNet.Identity;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using DRAMELIA.Models;
    using DRAMELIA.Models.Admin;

    public partial class BannersController : Controller
    {
        /// <summary>
        /// The active flag picks the list: true shows active banners under the title "Active", and
        /// false shows the rest under "Blocked".
        /// </summary>
        public ActionResult Index(bool active)
        {
            ApplicationUser login_user = getLoginUser();
            // A null user means no one is logged in, and the request is sent to the Account login
            // page instead.
            if (login_user != null)
            {
                // Admins get every menu flag set to true without any check of per-user rights.
                if (login_user.LoginType == userType.admin)
                {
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
                    // Staff marked inactive are logged out before anything is shown.
                    if (login_user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }

                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;

                    // Staff see only the sections whose permission is true; a flag never set here
                    // stays null in ViewBag, which the view reads as absent.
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
                    // Any other login type goes to the public home page; area "" leaves the Admin
                    // area.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            if (active)
            {
                ViewBag.Title = "Active";
            }
            else
            {
                ViewBag.Title = "Blocked";
            }


            // Each key is set by an earlier request, and removing it after copying it to ViewBag
            // makes the notice appear once only.
            if (TempData["bannerAdded"] != null)
            {
                ViewBag.bannerAdded = "success";
                TempData.Remove("bannerAdded");
            }
            if (TempData["bannerDeactivation"] != null)
            {
                ViewBag.bannerDeactivation = "success";
                TempData.Remove("bannerDeactivation");
            }
            if (TempData["bannerActivation"] != null)
            {
                ViewBag.bannerActivation = "success";
                TempData.Remove("bannerActivation");
            }
            if (TempData["bannerupdated"] != null)
            {
                ViewBag.bannerupdated = "success";
                TempData.Remove("bannerupdated");
            }
            

            // For example, active=false returns banners with IsActive false and UserId equal to
            // the logged-in user's Id, so users never see others' banners; ToList runs the query
            // before the view renders.
            return View(db.Banners.Where(s => s.IsActive == active && s.UserId == login_user.Id).ToList());
        }
    }
}

#pragma warning restore 1591
