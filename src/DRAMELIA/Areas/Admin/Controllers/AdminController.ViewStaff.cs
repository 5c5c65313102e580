/*
 * Lists staff accounts for the admin area, filtered by the active flag passed in, after gating the
 * request on the logged-in user's role. Admins get every menu flag in ViewBag; staff must be
 * active and hold the staff-management permission, and get only the flags they are granted; any
 * other user type is redirected away. The listing holds only staff created by the current user,
 * and one-time status messages waiting in TempData are copied into ViewBag for the view.
 */
using DRAMELIA.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity.EntityFramework;
using Rotativa;
using System.Security.Policy;
using RouteAttribute = System.Web.Mvc.RouteAttribute;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        // GET: Admin/Admin
        public ActionResult ViewStaff(bool active)
        {
            // A null result means nobody is signed in, which sends the request to the login page
            // below.
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (login_user.LoginType == userType.admin)
                {
                    // Only this admin branch sets the invoice and offer-request flags; staff never
                    // get them.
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
                    // Deactivated staff are logged out instead of just being refused this page.
                    if (!login_user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!login_user.StaffManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Flags are only ever set to true, so a permission the user lacks leaves that
                    // ViewBag entry null.
                    if (login_user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (login_user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (login_user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (login_user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (login_user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if(login_user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (login_user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (login_user.VendorManagement)
                        ViewBag.VendorManagement = true;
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
            ViewBag.Active = active;
            // Every path without a user has already returned, so login_user is non-null here. The
            // query runs only when ToList is called at the return.
            var u = from d in db.Users where d.LoginType == userType.staff && d.IsActive == active && d.CreatedBy == login_user.Id select d;
            // Each message is removed once read, so it is shown on a single page load.
            if (TempData["createstaff"] != null)
            {
                ViewBag.CreateStaff = TempData["createstaff"].ToString();
                TempData.Remove("createstaff");
            }
            if (TempData["expirestaff"] != null)
            {
                ViewBag.ExpireStaff = TempData["expirestaff"].ToString();
                TempData.Remove("expirestaff");
            }
            if (TempData["reactivatestaff"] != null)
            {
                ViewBag.reActivateStaff = TempData["reactivatestaff"].ToString();
                TempData.Remove("reactivatestaff");
            }
            return View(u.ToList());
        }
    }
}
