/*
 * Serves the admin home page and the vendor-creation form. The form is gated on the logged-in
 * user's role and permission flags. Depending on those, it either redirects elsewhere or fills
 * ViewBag with the name, the image and the menu flags the view uses.
 */
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Renders the default view without any user lookup or ViewBag values.
        /// </summary>
        public ActionResult Home()
        {
            return View();
        }

        public ActionResult CreateVender()
        {
            // A null result means nobody is logged in, and the user is redirected to the login
            // page.
            var user = getLoginUser();
            if (user != null)
            {
                // Admins get every menu flag set to true, including InvoiceManagement and
                // OfferRequestManagement, which the staff branch never sets.
                if (user.LoginType == DRAMELIA.Models.userType.admin)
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
                else if (user.LoginType == DRAMELIA.Models.userType.staff)
                {
                    // Being inactive is checked before any permission, so an inactive staff member
                    // is logged out even if they hold VendorManagement.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // VendorManagement is the permission that gates this page.
                    if (!user.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    // Staff get no LoginType value in ViewBag.
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each flag is set only when it is true; otherwise the entry stays unset and
                    // reads as null in the view.
                    if (user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    // Always true here, because the check above already returned otherwise.
                    if (user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    // Any other login type is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // This line is reached only for admins or permitted active staff, so user is non-null.
            ViewBag.ImageAddress = user.ImageUrl;



            return View();

        }
    }
}
