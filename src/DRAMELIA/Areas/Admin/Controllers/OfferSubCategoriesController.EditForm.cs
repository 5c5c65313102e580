/*
 * Renders the admin edit form for one offer subcategory. It first checks the logged-in user from
 * getLoginUser and fills ViewBag with the display name, image and management flags for the view.
 * Only after those checks pass does it look up the record in db by id and render it.
 */
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Data.Entity;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Rotativa;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using Microsoft.AspNet.Identity;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {
        // GET: Admin/OfferSubCategories/Edit/5
        public ActionResult Edit(int? id)
        {
            #region
            // A null user means nobody is signed in, so the else branch below sends them to the
            // login page.
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every management flag set to true, whatever permissions are stored
                // for them.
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
                    // Inactive staff are logged out before any permission is checked.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // This page needs category management, so staff without it are sent to the
                    // home page.
                    if (!loginUser.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;

                    // A staff flag is set only when that permission is granted, so ungranted ones
                    // stay unset in ViewBag. Only these eight permissions are checked for staff.
                    if (loginUser.AdManagement) { ViewBag.AdManagement = true; }
                    if (loginUser.BlogsManagement) { ViewBag.BlogsManagement = true; }
                    if (loginUser.CategoryManagement) { ViewBag.CategoryManagement = true; }
                    if (loginUser.CustomerManagement) { ViewBag.CustomerManagement = true; }
                    if (loginUser.OfferManagement) { ViewBag.OfferManagement = true; }
                    if (loginUser.PackageManagement) { ViewBag.PackageManagement = true; }
                    if (loginUser.StaffManagement) { ViewBag.StaffManagement = true; }
                    if (loginUser.VendorManagement) { ViewBag.VendorManagement = true; }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            #endregion

            // The access checks run before the id check, so a request without access and without
            // an id is redirected rather than getting a 400.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks up the row by primary key and returns null when no row matches, which
            // gives the 404 below.
            OfferSubCategory offerSubCategory = db.OfferSubCategories.Find(id);
            if (offerSubCategory == null)
            {
                return HttpNotFound();
            }
            return View(offerSubCategory);
        }
    }
}
