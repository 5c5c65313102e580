/*
 * Builds a sales report of vendor packages, grouped by the staff member each package is linked to.
 * The PackageSale action first resolves the logged-in user. Anyone who is not an admin or an
 * active staff member is redirected. For the others it sets the ViewBag flags that turn on menu
 * sections. It then loads the packages whose AssignDate falls in the requested range and totals
 * each staff member's packages into one ReportClass row for the view.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Rotativa;
using System.Web.UI.WebControls;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class VendorPackagesController : Controller
    {
        /// <summary>
        /// f is the start and d the end of the date range, and both bounds are inclusive.
        /// </summary>
        public ActionResult PackageSale(DateTime? d, DateTime? f)
        {
            var user = getLoginUser();
            if (user != null)
            {
                // Admins get every menu flag set to true, whatever permissions are stored on their
                // account.
                if (user.LoginType == userType.admin)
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
                else if (user.LoginType == userType.staff)
                {
                    // An inactive staff account is logged out before any menu flags are set.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Only the flags this staff member holds are set; the others stay unset in
                    // ViewBag.
                    if (user.AdManagement == true) { ViewBag.AdManagement = true; }
                    if (user.BlogsManagement == true) { ViewBag.BlogsManagement = true; }
                    if (user.CategoryManagement == true) { ViewBag.CategoryManagement = true; }
                    if (user.CustomerManagement == true) { ViewBag.CustomerManagement = true; }
                    if (user.OfferManagement == true) { ViewBag.OfferManagement = true; }
                    if (user.PackageManagement == true) { ViewBag.PackageManagement = true; }
                    if (user.StaffManagement == true) { ViewBag.StaffManagement = true; }
                    if (user.VendorManagement == true) { ViewBag.VendorManagement = true; } 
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
            // ToList runs the date filter in the database, so the grouping below happens in
            // memory, where getUserName, getAddress and getPhone can be called.
            var result = db.VendorPackages.Where(p => p.AssignDate >= f && p.AssignDate <= d).ToList();
            // Two packages for one staff id with TotalBill 100 and 250 give Amount 350 and Sales
            // 2.
            var records = result.GroupBy(u => u.StaffProxy.Id)
                .Select(items => new ReportClass
                {
                    EUserName = getUserName(items.Key),
                    Amount = items.Sum(u => u.TotalBill),
                    Sales = items.Count(),
                    Address = getAddress(items.Key),
                    Phone = getPhone(items.Key)

                }).ToList();

            // The range is passed back so the view can show which dates the report covers.
            ViewBag.d = d;
            ViewBag.f = f;
            return View(records);
        }
    }
}
