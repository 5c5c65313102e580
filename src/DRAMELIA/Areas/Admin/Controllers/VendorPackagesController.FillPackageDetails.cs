/*
 * Returns the price and day count of one package as JSON, after checking who is logged in. With no
 * user the request goes to the login page, and a user who is neither admin nor staff goes to the
 * home page. An inactive staff member goes to logout. Admins and active staff get their display
 * name, image and management flags set in ViewBag. Only after all these checks does the package
 * lookup run.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class VendorPackagesController : Controller
    {
        // GET: Admin/VendorPackages
        public ActionResult FillPackageDetails(int? PackageId)
        {
            var loginuser = getLoginUser();
            if (loginuser != null)
            {

                // An admin sees every admin area and is the only user given LoginType "Admin".
                if (loginuser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loginuser.DisplayName;
                    ViewBag.Image = loginuser.ImageUrl;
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
                else if (loginuser.LoginType == userType.staff)
                {
                    // Inactive staff are sent to the Account LogOut action before any ViewBag
                    // value is set.
                    if (loginuser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff get only the flags their own account grants, and flags they lack are
                    // never added to ViewBag. InvoiceManagement, OfferRequestManagement and
                    // LoginType are not set on this path.
                    ViewBag.DisplayName = loginuser.DisplayName;
                    ViewBag.Image = loginuser.ImageUrl;
                    if (loginuser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loginuser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (loginuser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (loginuser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (loginuser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    if (loginuser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (loginuser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (loginuser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                // With no login user at all, the request goes to the Account Login page.
                return RedirectToAction("Login", "Account", new { area = "" });
            }






            // Find looks the package up by its primary key.
            Packages package = db.Packages.Find(PackageId);
            // Only Price and Days are copied into a new object, so the JSON carries those two
            // stored values. A package with Price 500 and Days 3 returns those same numbers.
            var priceAndDays = new Packages
            {
                Price = package.Price,
                Days = package.Days
            };

            // AllowGet is needed because this is a GET action, and MVC refuses JSON responses to
            // GET requests without it.
            return Json(priceAndDays, JsonRequestBehavior.AllowGet);
        }
    }
}
