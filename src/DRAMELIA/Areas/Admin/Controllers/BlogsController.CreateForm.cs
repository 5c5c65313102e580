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
            var data = getLoginUser();
            // A null user is treated as not logged in and sent to the login page.
            if (data != null)
            {
                if (data.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = data.DisplayName;
                    ViewBag.Image = data.ImageUrl;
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
                else if (data.LoginType == userType.staff)
                {
                    // Checked before any menu flag is set, so an inactive staff member is logged
                    // out and never sees the page.
                    if (!data.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!data.BlogsManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = data.DisplayName;
                    ViewBag.Image = data.ImageUrl;
                    // Flags are only ever set to true here; a permission that is off leaves its
                    // ViewBag entry null, so the view must treat a missing entry as hidden.
                    if (data.AdManagement) { ViewBag.AdManagement = true; }
                    if (data.BlogsManagement) { ViewBag.BlogsManagement = true; }
                    if (data.CategoryManagement) { ViewBag.CategoryManagement = true; }
                    if (data.CustomerManagement) { ViewBag.CustomerManagement = true; }
                    if (data.OfferManagement) { ViewBag.OfferManagement = true; }
                    if (data.PackageManagement) { ViewBag.PackageManagement = true; }
                    if (data.StaffManagement) { ViewBag.StaffManagement = true; }
                    if (data.VendorManagement) { ViewBag.VendorManagement = true; }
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
            return View();
        }
    }
}
