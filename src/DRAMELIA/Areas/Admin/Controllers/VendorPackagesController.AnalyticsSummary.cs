/*
 * Serves the admin-area analytics summary page. It gets the signed-in user from getLoginUser and
 * redirects anyone who is not an administrator or an active staff member. For allowed users it
 * sets ViewBag flags the view can use to choose which management sections to show. It then loads
 * the vendor packages assigned to one staff username within a date window.
 */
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
        /// f is the start and d the end of the AssignDate range; username is matched against the
        /// assigned staff member's UserName, not the signed-in user's.
        /// </summary>
        public ActionResult AnalyticsSummary(DateTime? d, DateTime? f, String username)
        {
            // get the signed-in user; first case: signed in as an administrator
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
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
                    // A deactivated staff account is sent to LogOut before any ViewBag value is
                    // set.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Staff get only the flags their own record enables; InvoiceManagement,
                    // OfferRequestManagement and LoginType are never set on this branch.
                    if (loginUser.AdManagement == true)
                        ViewBag.AdManagement = true;
                    if (loginUser.BlogsManagement == true)
                        ViewBag.BlogsManagement = true;
                    if (loginUser.CategoryManagement == true)
                        ViewBag.CategoryManagement = true;
                    if (loginUser.CustomerManagement == true)
                        ViewBag.CustomerManagement = true;
                    if (loginUser.OfferManagement == true)
                        ViewBag.OfferManagement = true;
                    if (loginUser.PackageManagement == true)
                        ViewBag.PackageManagement = true;
                    if (loginUser.StaffManagement == true)
                        ViewBag.StaffManagement = true;
                    if (loginUser.VendorManagement == true)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    // Signed-in users of any other type go to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                // With no signed-in user, the request goes to the login page in the root area.
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // This query runs only after a role check passes. Both bounds are inclusive and
            // compare full DateTime values. If d is midnight on the 31st, a package assigned at
            // midnight on the 31st is included, but one assigned at 09:00 that day is not.
            var list = (from p in db.VendorPackages
                        where ((p.AssignDate >= f && p.AssignDate <= d) && p.StaffProxy.UserName == username)
                        select p).ToList();
            return View(list);
        }

        #endregion
    }
}
