/*
 * Handles a posted product search that redirects to the Shop action, and the account page. Both
 * look up the signed-in user through getLoginUser and copy the display name, image and role into
 * ViewBag. Vendor employees get their creator's id as UserId, so they are grouped under their
 * vendor. MyAccount also requires a signed-in, active user and moves one-shot TempData messages
 * into ViewBag before rendering.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        [HttpPost]
        public ActionResult Search()
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                // Only these three login types set LoginType, and any other value leaves it unset.
                // UserId is set only for vendors and vendor employees.
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            // Format turns a missing form field into an empty string instead of null, so
            // search_product is always a string.
            string name = string.Format("{0}", Request.Form["search_product"]);
            // Shop receives only filter and search_product as route values.
            return RedirectToAction("Shop", new { filter = 7, search_product = name });
        }

        public ActionResult MyAccount()
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                // This check comes before any ViewBag setup, so a deactivated account with a live
                // session is sent to LogOut instead of seeing the page.
                if (!user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                    // Only vendors get EmployeeManagement, and for other roles it stays unset.
                    ViewBag.EmployeeManagement = true;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // Each TempData entry is copied once and then removed, so a message shown here does
            // not appear again on a later request.
            if (TempData["errorMessage"] != null)
            {
                ViewBag.Error = TempData["errorMessage"].ToString();
                TempData.Remove("errorMessage");
            }
            if (TempData["addrequest"] != null)
            {
                ViewBag.AddRequest = TempData["addrequest"].ToString();
                TempData.Remove("addrequest");
            }
            if (TempData["addEmployee"] != null)
            {
                ViewBag.addEmployee = TempData["addEmployee"].ToString();
                TempData.Remove("addEmployee");
            }
            return View();
        }
    }
}
