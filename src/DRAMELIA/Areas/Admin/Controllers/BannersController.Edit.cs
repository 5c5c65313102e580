/*
 * Handles the posted banner edit form in the admin area. It first checks the logged-in user:
 * admins get every management flag set in ViewBag, active staff get only the flags their
 * permissions allow, and anyone else is redirected. Then, if the bound banner passes validation,
 * it optionally replaces the thumbnail from an uploaded file, stamps the update time and saves the
 * whole entity.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        // POST: Admin/Banners/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Title,Thumbnail,Description,IsActive,ImageFile,CreatedAt,UpdatedAt,UserId")] Banner banner)
        {
            // A null user means no login, so the request goes to the login page and nothing is
            // saved.
            var user = getLoginUser();
            if (user != null)
            {
                // The admin branch also sets InvoiceManagement and OfferRequestManagement, which
                // the staff branch never sets.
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
                    // Inactive staff are sent to LogOut before any ViewBag value is set or
                    // anything is saved.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each flag is assigned only when the permission is true, so a missing
                    // permission leaves that ViewBag entry unset rather than false.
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
                    // Any login type other than admin or staff goes to the public home page
                    // without saving.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            if (ModelState.IsValid)
            {
                // With no new file, Thumbnail keeps whatever value was posted in the form.
                if (banner.ImageFile != null)
                {
                    banner.Thumbnail = UploadUserImage(banner.ImageFile, true, 0);
                }
                banner.UpdatedAt = GetCurrentTime();
                // Marking the entity Modified writes every column from the bound values, so
                // CreatedAt and UserId are taken from the posted form as well.
                db.Entry(banner).State = EntityState.Modified;
                db.SaveChanges();
                // TempData keeps this flag across the redirect so the index view can read it.
                TempData["bannerupdated"] = "success";
                return RedirectToAction("Index", new { active = true });
            }
            // Invalid input re-renders the form with the bound banner and the ViewBag flags
            // already set above.
            return View(banner);
        }

    }
}
