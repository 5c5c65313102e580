/*
 * Handles both steps of creating a package in the admin area: the GET action renders the empty
 * form, and the POST action validates and stores what was submitted. Both actions first resolve
 * the logged-in user and gate access the same way. A missing user goes to login, an inactive staff
 * member is logged out, and staff without package rights or any other login type go to the home
 * page. For allowed callers they fill ViewBag with the display name, image and one flag per
 * management area for the view. The POST then stamps the owner and time, fills default limits,
 * saves through db and redirects to the package list.
 */
using DRAMELIA.Models;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Package;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        /// <summary>
        /// Builds the page for creating a package; only administrators and active staff with package
        /// rights reach the view, every other caller is redirected.
        /// </summary>
        public ActionResult Create()
        {
            // A null user skips every branch below and ends at the redirect to Account/Login.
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
                    // Activity is checked before package rights, so an inactive staff member is
                    // logged out even when they hold package rights.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!loginUser.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;


                    // Each flag is set only when the matching staff right is true, and a flag
                    // never set reads as null from ViewBag in the view. Staff never get
                    // InvoiceManagement or OfferRequestManagement here; only the admin branch sets
                    // those.
                    if (loginUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }


                    if (loginUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (loginUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (loginUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (loginUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    // Staff without PackageManagement have already been redirected above, so this
                    // flag is always set for staff who reach it.
                    if (loginUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (loginUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (loginUser.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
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

        /// <summary>
        /// The Bind list limits which posted fields reach the model; UserId and CreatedAt are
        /// excluded and are set on the server below.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Name,Price,IsActive,IsLimited,MaxOfferLimit,AdLimit,MaxAdLimit,ShowToAll,Days")] Packages packages)
        {
            // The access checks repeat those of the GET action, so a failed validation can
            // re-render the same view with the same ViewBag data.
            var user = getLoginUser();
            if (user != null)
            {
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
                    if (user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!user.PackageManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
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
                    if (user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            // user cannot be null here, since the null path and every rejected path have already
            // returned.
            if (ModelState.IsValid)
            {
                packages.UserId = user.Id;
                packages.CreatedAt = GetCurrentTime();
                // When offers are not limited, MaxOfferLimit is overwritten with 100 whatever was
                // posted. For example, IsLimited false with MaxOfferLimit 5 is saved as 100.
                // AdLimit governs MaxAdLimit the same way.
                if (!packages.IsLimited)
                {
                    packages.MaxOfferLimit = 100;
                }
                if (!packages.AdLimit)
                {
                    packages.MaxAdLimit = 100;
                }
                db.Packages.Add(packages);
                db.SaveChanges();
                // TempData keeps the success marker across the redirect, so the following Index
                // request can read it once.
                TempData["createpackage"] = "success";
                return RedirectToAction("Index", new { status = true });
            }
            // On invalid input nothing is saved, and the posted package goes back to the form
            // together with its ModelState errors.
            return View(packages);
        }
    }
}
