/*
 * Shows the admin area's list of vendor accounts, filtered by an active flag and limited to
 * vendors created by the signed-in user. The signed-in user comes from getLoginUser and decides
 * the outcome: no user goes to login, inactive staff are logged out, and staff without vendor
 * rights or any other login type go home. For admins and permitted staff, ViewBag flags are set to
 * control which management sections the navigation shows. Messages left in TempData by other
 * actions are then moved into ViewBag for one display, and the vendor list is queried from
 * db.Users.
 */
using Microsoft.AspNet.Identity.Owin;
using DRAMELIA.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        
        /// <summary>
        /// active picks which vendors are listed: true lists active vendors, false lists
        /// deactivated ones. The value is also passed to the view through ViewBag.Active.
        /// </summary>
        public ActionResult ViewVender(bool active)
        {
            //Manage Navigation
            ApplicationUser login_user = getLoginUser();
            // A null user means nobody is signed in, so the request goes to the root area's
            // Account Login page.
            if (login_user != null)
            {
                if (login_user.LoginType == userType.admin)
                {
                    // Only admins get LoginType, and every management section is shown for
                    // them regardless of their individual permission fields.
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
                    // Inactive staff are logged out before their permissions are checked at all.
                    if (!login_user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without vendor rights are sent home, so any staff member who gets past
                    // this line has VendorManagement true.
                    if (!login_user.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Flags for sections the staff member lacks are never set and stay null in
                    // ViewBag. Staff never get InvoiceManagement, OfferRequestManagement or
                    // LoginType here, even though admins get all three.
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
                    // Any other login type, vendors included, may not open this page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            ViewBag.Active = active;
            // The query is not run until ToList at the end. It matches only vendors whose
            // CreatedBy equals the current user's Id, for admins as well. For example, staff user
            // X calling with active=false sees only deactivated vendors that X created.
            IQueryable<ApplicationUser> vendors = from u in db.Users
                                                  where u.LoginType == userType.vendor && u.IsActive == active && u.CreatedBy == login_user.Id
                                                  select u;
            // Each message key is copied into ViewBag, often under a different name, and then
            // removed from TempData so the notice shows only once. The view must read the ViewBag
            // names, not the TempData keys.
            if (TempData["message"] != null)
            {
                ViewBag.CreateVendor = TempData["message"].ToString();
                TempData.Remove("message");
            }
            if (TempData["levelmessage"] != null)
            {
                ViewBag.LevelMessage = TempData["levelmessage"].ToString();
                TempData.Remove("levelmessage");
            }
            if (TempData["decreaselevel"] != null)
            {
                ViewBag.decreaseLevel = TempData["decreaselevel"].ToString();
                TempData.Remove("decreaselevel");
            }
            if (TempData["expiremessage"] != null)
            {
                ViewBag.ExpireMessage = TempData["expiremessage"].ToString();
                TempData.Remove("expiremessage");
            }
            if (TempData["reactivatemessage"] != null)
            {
                ViewBag.reactivateMessage = TempData["reactivatemessage"].ToString();
                TempData.Remove("reactivatemessage");
            }
            if (TempData["markAsFeatureAgency"] != null)
            {
                ViewBag.markAsFeatureAgency = TempData["markAsFeatureAgency"].ToString();
                TempData.Remove("markAsFeatureAgency");
            }
            if (TempData["unmarkAsFeatureAgency"] != null)
            {
                ViewBag.unmarkAsFeatureAgency = TempData["unmarkAsFeatureAgency"].ToString();
                TempData.Remove("unmarkAsFeatureAgency");
            }
            if (TempData["markAsTitaniumAgency"] != null)
            {
                ViewBag.markAsTitaniumAgency = TempData["markAsTitaniumAgency"].ToString();
                TempData.Remove("markAsTitaniumAgency");
            }
            if (TempData["removeTitaniumAgency"] != null)
            {
                ViewBag.removeTitaniumAgency = TempData["removeTitaniumAgency"].ToString();
                TempData.Remove("removeTitaniumAgency");
            }
            // Runs the query and passes the materialized list of vendors to the view as its model.
            return View(vendors.ToList());
        }
    }
}
