/*
 * Shows the admin-area package list for the signed-in user, after checking who is logged in and
 * what they may reach. Admins get every menu flag set in ViewBag. Staff must be active and hold
 * package rights, and get only the flags their own rights allow. Flash messages from create, edit
 * or expire actions are then moved into ViewBag, and the packages matching the requested active or
 * blocked status and owned by this user are passed to the view.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        /// <summary>
        /// The status value picks which list is shown: true lists active packages, false lists
        /// blocked ones.
        /// </summary>
        public ActionResult Index(bool status)
        {
            var login_user = getLoginUser();
            // A null user means nobody is signed in, so the else branch sends the request to the
            // login page.
            if (login_user != null)
            {
                if (login_user.LoginType == userType.admin)
                {
                    // Only admins get a LoginType label. Staff leave it unset, so the view can
                    // tell the two roles apart.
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
                    // Inactive staff are logged out before their rights are checked.
                    if (login_user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without package rights cannot open this page and are sent to the
                    // public home page.
                    if (!login_user.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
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
                    if (login_user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (login_user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (login_user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    // Any login type other than admin or staff is also sent home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            if (status == true)
                ViewBag.Title = "Active";
            else
                ViewBag.Title = "Block";

            // Each message is copied and then removed from TempData, so it is shown once and not
            // again on a later request.
            if (TempData["createpackage"] != null)
            {
                ViewBag.CreatePackage = TempData["createpackage"].ToString();
                TempData.Remove("createpackage");
            }
            if (TempData["editpackage"] != null)
            {
                ViewBag.EditPackage = TempData["editpackage"].ToString();
                TempData.Remove("editpackage");
            }
            if (TempData["expirepackage"] != null)
            {
                ViewBag.ExpirePackage = TempData["expirepackage"].ToString();
                TempData.Remove("expirepackage");
            }

            // The list holds only packages whose UserId equals the signed-in user's Id, in Id
            // order, and this applies to admins as well.
            return View(db.Packages.Where(p => p.IsActive == status && p.UserId == login_user.Id).OrderBy(p => p.Id).ToList());
        }
    }
}
