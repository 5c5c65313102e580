/*
 * Gates the admin new-post page by the current login user's type and flags, then fills ViewBag
 * with the name, image and menu flags the view reads. No login goes to the login page, inactive
 * staff are logged out, and other types or staff without blog rights go home; the view renders
 * only after every check passes.
 */
using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        /// <summary>
        /// Shows the new-post page only to admins and to active staff with blog rights; everyone else
        /// is redirected before any ViewBag value is set.
        /// </summary>
        public ActionResult Create()
        {
            // A null result is treated as no one logged in.
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every management flag as true regardless of their stored flags, and
                // only this branch sets LoginType.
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
                    // Activity is checked before rights, so an inactive staff member is logged out
                    // even with blog rights.
                    if (!loginUser.IsActive)
                    {
                        // The empty area routes out of Admin to the root controllers, as in every
                        // redirect here.
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!loginUser.BlogsManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Flags are set only when granted, so denied keys stay null, not false; staff
                    // never get InvoiceManagement or OfferRequestManagement.
                    if (loginUser.AdManagement) { ViewBag.AdManagement = true; }
                    if (loginUser.BlogsManagement) { ViewBag.BlogsManagement = true; }
                    if (loginUser.CategoryManagement) { ViewBag.CategoryManagement = true; }
                    if (loginUser.CustomerManagement) { ViewBag.CustomerManagement = true; }
                    if (loginUser.OfferManagement) { ViewBag.OfferManagement = true; }
                    if (loginUser.PackageManagement) { ViewBag.PackageManagement = true; }
                    if (loginUser.StaffManagement) { ViewBag.StaffManagement = true; }
                    if (loginUser.VendorManagement) { ViewBag.VendorManagement = true; }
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
            return View();
        }
    }
}
