using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class VendorPackagesController : Controller
    {

        #region Analytics Summary
        /// <summary>
        /// Shows the vendor packages assigned to the staff member named by username, after the
        /// login checks have filled the menu flags for the view.
        /// </summary>
        public ActionResult AnalyticsSummary(DateTime? d, DateTime? f, String username)
        {
            //get loginUserControl control
            // frist case login as an adminastor
            ApplicationUser u = getLoginUser();
            if (u != null)
            {
                if (u.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = u.DisplayName;
                    ViewBag.Image = u.ImageUrl;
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
                else if (u.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before any menu flag is set, so they never see
                    // the page.
                    if (u.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = u.DisplayName;
                    ViewBag.Image = u.ImageUrl;
                    // A flag not granted is left unset, so the ViewBag entry stays null rather
                    // than false.
                    if (u.AdManagement == true)
                        ViewBag.AdManagement = true;
                    if (u.BlogsManagement == true)
                        ViewBag.BlogsManagement = true;
                    if (u.CategoryManagement == true)
                        ViewBag.CategoryManagement = true;
                    if (u.CustomerManagement == true)
                        ViewBag.CustomerManagement = true;
                    if (u.OfferManagement == true)
                        ViewBag.OfferManagement = true;
                    if (u.PackageManagement == true)
                        ViewBag.PackageManagement = true;
                    if (u.StaffManagement == true)
                        ViewBag.StaffManagement = true;
                    if (u.VendorManagement == true)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    // Any login type other than admin or staff goes to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                // No logged-in user means a login is required first.
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // f is the inclusive lower bound and d the inclusive upper bound on AssignDate; if
            // either is null, the comparison never matches and the list comes back empty.
            var list = (from p in db.VendorPackages
                        where ((p.AssignDate >= f && p.AssignDate <= d) && p.StaffProxy.UserName == username)
                        select p).ToList();
            return View(list);
        }

        #endregion
    }
}
