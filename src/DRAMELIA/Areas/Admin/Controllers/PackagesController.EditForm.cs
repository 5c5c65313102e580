/*
 * Serves the admin-area edit form for one package: it first checks access by the signed-in user's
 * role, then loads the package by id and renders it. Access checks run before the id is examined,
 * so a signed-out request with no id is sent to login rather than getting a 400. The ViewBag flags
 * set along the way tell the view which management sections to show, and a flag left unset is
 * simply absent from the ViewBag.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        public ActionResult Edit(int? id)
        {
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Administrators skip the active and permission checks and get every section flag
                // set, plus LoginType "Admin".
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
                    // An inactive staff account is logged out before any permission is looked at.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without package rights are sent home, because this page belongs to
                    // that section.
                    if (!loginUser.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Each flag below is set only when the staff account holds that right, so the
                    // shown sections follow the account's permissions.
                    if (loginUser.AdManagement)
                    { ViewBag.AdManagement = true; }
                    if (loginUser.BlogsManagement)
                    { ViewBag.BlogsManagement = true; }
                    if (loginUser.CategoryManagement)
                    { ViewBag.CategoryManagement = true; }
                    if (loginUser.CustomerManagement)
                    { ViewBag.CustomerManagement = true; }
                    if (loginUser.OfferManagement)
                    { ViewBag.OfferManagement = true; }
                    if (loginUser.PackageManagement)
                    { ViewBag.PackageManagement = true; }
                    if (loginUser.StaffManagement)
                    { ViewBag.StaffManagement = true; }
                    if (loginUser.VendorManagement)
                    { ViewBag.VendorManagement = true; }

                }
                else
                {
                    // Any other login type is sent home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the package up by primary key and returns null when no row matches, which
            // becomes the 404 below.
            Packages packages = db.Packages.Find(id);
            if (packages == null)
            {
                return HttpNotFound();
            }

            return View(packages);
        }
    }
}
