using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {

        /// <summary>
        /// Shows the add-subcategory form only to signed-in staff or admins; signed-out users go to
        /// login, inactive staff are logged out, and every other login type is sent home.
        /// </summary>
        public ActionResult Create()
        {
            ApplicationUser userID = getLoginUser();
            if (userID != null)
            {
                if (userID.LoginType == userType.staff)
                {
                    // Checked before any ViewBag entry is set, so an inactive staff member never
                    // gets a rendered page.
                    if (!userID.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = userID.DisplayName;
                    ViewBag.Image = userID.ImageUrl;
                    // Staff flags are copied only when true; an unset ViewBag entry is null, so
                    // the layout hides that menu section.
                    if (userID.AdManagement)
                    {
                        // Staff never receive InvoiceManagement or OfferRequestManagement here;
                        // only the admin branch sets those two.
                        ViewBag.AdManagement = true;
                    }
                    if (userID.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (userID.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (userID.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (userID.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (userID.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (userID.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (userID.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else if (userID.LoginType == userType.admin)
                {
                    // LoginType goes into ViewBag only for admins.
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = userID.DisplayName;
                    ViewBag.Image = userID.ImageUrl;
                    // Admins get every menu section without checking their stored permission
                    // flags.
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
