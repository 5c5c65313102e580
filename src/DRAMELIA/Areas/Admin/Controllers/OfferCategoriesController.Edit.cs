/*
 * Handles the POST of the offer-category edit form. It first resolves the logged-in user and fills
 * ViewBag menu flags by role, redirecting anyone without access. It then either saves the posted
 * category and redirects to the list, or redisplays the form with a sub-category dropdown.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Web.Mvc;
using System.Web.UI;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {
        /// <summary>
        /// Bind Include limits model binding to the listed fields, so any other posted value is
        /// ignored.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Name,SubCategoryId,Description,CreatedAt,UpdatedAt,Thumbnail,ImageFile,IsActive,UserId")] OfferCategory offerCategory)
        {
            // A null user is sent to the login page before any data is touched.
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                // Admins get every menu flag set to true, regardless of their own permission
                // properties.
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
                    // Inactive staff are logged out before their permissions are checked.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without category permission are sent home, so the CategoryManagement
                    // check further down always sets the flag.
                    if (!user.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each flag is set only when the user holds that permission. LoginType,
                    // InvoiceManagement and OfferRequestManagement are not set for staff here.
                    if (user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (user.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (user.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is redirected home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // On validation failure the code skips saving and falls through to redisplay the form.
            if (ModelState.IsValid)
            {
                if (offerCategory.ImageFile != null)
                {
                    // Thumbnail is replaced only when a new file was posted; otherwise the bound
                    // Thumbnail value is kept.
                    offerCategory.Thumbnail = UploadUserImage(offerCategory.ImageFile, true, 0);
                }
                offerCategory.UpdatedAt = GetCurrentTime();
                // Setting the state to Modified attaches the posted object and makes SaveChanges
                // update all its mapped columns, including CreatedAt as posted.
                db.Entry(offerCategory).State = EntityState.Modified;
                db.SaveChanges();
                // TempData carries the success flag across the redirect to Index.
                TempData["editcategory"] = "success";
                return RedirectToAction("Index", new { status = true });
            }
            // The dropdown is rebuilt for the redisplay, preselecting the posted SubCategoryId.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name", offerCategory.SubCategoryId);
            return View(offerCategory);
        }
    }
}
