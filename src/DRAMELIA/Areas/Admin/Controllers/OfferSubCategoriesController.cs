/*
 * Shows and handles the admin-area form for adding an offer subcategory. Both actions first get
 * the signed-in user and apply the same gate: no user goes to login, staff must be active and hold
 * the category right, admins pass, and any other login type goes home. Users who pass have their
 * name, image and menu flags put in ViewBag for the view. The POST action then, if model
 * validation passed, uploads an optional image, stamps the owner and creation time, adds the
 * record to db, saves, and redirects to Index.
 */
using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {

        /// <summary>
        /// Shows the add-subcategory form only to signed-in staff with category rights or admins;
        /// signed-out users go to login, inactive staff are logged out, and everyone else is sent home.
        /// </summary>
        public ActionResult Create()
        {
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                if (loginUser.LoginType == userType.staff)
                {
                    // Activity is checked before the category right, so an inactive staff member
                    // is logged out even if they hold that right.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!loginUser.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    // Staff get only the flags they actually hold. ViewBag.LoginType,
                    // InvoiceManagement and OfferRequestManagement are never set here, so the view
                    // sees them as null for staff.
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    if (loginUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else if (loginUser.LoginType == userType.admin)
                {
                    // Admins get every flag set to true whatever their own user properties say,
                    // and only this branch sets ViewBag.LoginType.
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
        /// The Bind list limits form binding to Name, Description and ImageFile. Thumbnail, UserId
        /// and CreatedAt therefore cannot come from the posted form and are filled in below.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Name,Description,ImageFile")] OfferSubCategory offerSubCategory)
        {
            // This repeats the GET gate but tests admin before staff. The result is the same,
            // because a user has only one LoginType.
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
                    if (!user.CategoryManagement)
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
            // ViewBag is filled before validation is checked, so the form shown again after a
            // failure still has the header and menu values.
            if (ModelState.IsValid)
            {
                // Thumbnail is set only when a file was posted. Otherwise it keeps the model's
                // default, because it is not in the Bind list.
                if (offerSubCategory.ImageFile != null)
                {
                    offerSubCategory.Thumbnail = UploadUserImage(offerSubCategory.ImageFile, true, 0);
                }
                // user cannot be null here, because the null case already returned the login
                // redirect.
                offerSubCategory.UserId = user.Id;
                offerSubCategory.CreatedAt = GetCurrentTime();
                db.OfferSubCategories.Add(offerSubCategory);
                // Saving happens before the redirect, so if SaveChanges throws, the user is never
                // sent to Index.
                db.SaveChanges();
                // The status=true route value goes to Index in the query string.
                return RedirectToAction("Index", new { status = true });
            }
            // When validation fails, the same view is shown with the posted values. Nothing is
            // uploaded or saved in that case.
            return View(offerSubCategory);
        }
    }
}
