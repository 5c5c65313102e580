/*
 * Deactivates an offer subcategory from a posted admin form. It first checks the logged-in user
 * and fills ViewBag menu flags, then clears the record's IsActive flag, stamps UpdatedAt and
 * redirects to the list. Admins always pass. Staff must be active and hold CategoryManagement. Any
 * other role, or no login, is redirected before the database is touched.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Offer;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {
        /// <summary>
        /// Only a POST that carries a valid antiforgery token reaches this action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult BlockCategory(int? id)
        {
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
                    // Inactive staff are sent to LogOut before their permissions are checked.
                    if (!user.IsActive)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!user.CategoryManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each flag is set only when the staff permission is true, so unset entries
                    // stay absent from ViewBag.
                    if (user.AdManagement) { ViewBag.AdManagement = true; }
                    if (user.BlogsManagement) { ViewBag.BlogsManagement = true; }
                    if (user.CategoryManagement) { ViewBag.CategoryManagement = true; }
                    if (user.CustomerManagement) { ViewBag.CustomerManagement = true; }
                    if (user.OfferManagement) { ViewBag.OfferManagement = true; }
                    if (user.PackageManagement) { ViewBag.PackageManagement = true; }
                    if (user.StaffManagement) { ViewBag.StaffManagement = true; }
                    if (user.VendorManagement) { ViewBag.VendorManagement = true; }
                }
                else { return RedirectToAction("Index", "Home", new { area = "" }); }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // A missing id returns 400, and an id with no matching row returns 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OfferSubCategory offerSubCategory = db.OfferSubCategories.Find(id);
            if (offerSubCategory == null)
            {
                return HttpNotFound();
            }
            // The row is kept rather than deleted, so blocking only turns the flag off.
            offerSubCategory.IsActive = false;
            offerSubCategory.UpdatedAt = GetCurrentTime();
            // Marking the entry Modified makes SaveChanges write the changed flag and timestamp.
            db.Entry(offerSubCategory).State = EntityState.Modified;
            db.SaveChanges();
            // The route value status=false is passed on to Index.
            return RedirectToAction("Index", new { status = false });
        }
    }
}
