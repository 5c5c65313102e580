/*
 * Renders the admin-area list of offer categories owned by the signed-in user, showing either
 * active or inactive ones according to the status parameter. The action first resolves the login
 * user. It then redirects in these cases: no login, an inactive staff account, staff without
 * category rights, or any other login type. Otherwise it fills ViewBag with the display details
 * and the menu flags the view uses. Finally it moves any one-shot create or edit messages from
 * TempData into ViewBag and queries the categories.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {
        // GET: OfferCategories
        public ActionResult Index(bool status)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                // Admins get every menu flag set, while staff only get the flags their own
                // record grants.
                if (login_user.LoginType == userType.admin)
                {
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
                    // An inactive staff account is sent to the LogOut action rather than to the
                    // home page.
                    if (login_user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Category rights gate this page itself, and the check runs before any ViewBag
                    // value is set for staff.
                    if (!login_user.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Each flag is set only when the record grants it, so a flag that is not
                    // granted stays absent from ViewBag and reads as null in the view rather than
                    // false.
                    if (login_user.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (login_user.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (login_user.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (login_user.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (login_user.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (login_user.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (login_user.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (login_user.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the public home page instead of
                    // seeing this list.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                // A request with no login user goes to the public Login page.
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // A message stored under this key is copied to ViewBag once and then removed, so it
            // shows on this render only.
            if (TempData["createcategory"] != null)
            {
                ViewBag.CreateCategory = TempData["createcategory"].ToString();
                TempData.Remove("createcategory");
            }
            if (TempData["editcategory"] != null)
            {
                ViewBag.EditCategory = TempData["editcategory"].ToString();
                TempData.Remove("editcategory");
            }
            // Passing status back lets the view tell whether it is listing active (true) or
            // inactive (false) categories.
            ViewBag.Status = status;
            // login_user cannot be null here because every null path has already returned. Only
            // the user's own rows match, even for admins. For example, with status false and user
            // Id 5, only categories with UserId 5 and IsActive false are listed.
            var model = db.OfferCategories.Where(s => s.UserId == login_user.Id && s.IsActive == status);
            // ToList runs the query here, so the view receives a materialised list.
            return View(model.ToList());
        }
    }
}
