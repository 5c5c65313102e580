/*
 * Serves the admin-area form for creating a banner and saves the posted banner. Both actions first
 * read the logged-in user through getLoginUser. Anonymous users go to login, deactivated staff are
 * logged out, and other login types go to the public home page. Admins and active staff get
 * ViewBag entries that the view reads. The POST action then saves a valid banner with a server-set
 * owner, timestamp and optional thumbnail, and redirects to Index.
 */
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        /// <summary>
        /// The GET action only prepares ViewBag and renders an empty form, so no banner model is
        /// passed to the view.
        /// </summary>
        public ActionResult Create()
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                // Admins get LoginType "Admin" and every management flag set to true, whatever
                // their individual permission properties hold.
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
                    // An inactive staff account is redirected to log out before any ViewBag value
                    // is set.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each staff flag is set only when the matching permission is true; unset
                    // ViewBag entries read as null in the view. This branch sets no LoginType,
                    // InvoiceManagement or OfferRequestManagement.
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
                    // Any login type other than admin or staff is sent to the public Home page in
                    // the root area.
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
        /// The antiforgery check rejects a post that lacks the token issued with the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Title,Description,IsActive,ImageFile")] Banner banner)
        {
            var user = getLoginUser();
            if (user != null)
            {
                // ViewBag is filled before the validity check, so the form redisplayed at the end
                // gets the same flags as the GET action.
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
            // Validation covers only the bound properties.
            if (ModelState.IsValid)
            {
                // Thumbnail is set only when a file was posted; otherwise it keeps the model's
                // default.
                if (banner.ImageFile != null)
                {
                    banner.Thumbnail = UploadUserImage(banner.ImageFile, true, 0);
                }
                // The owner is taken from the logged-in user, never from form data.
                banner.UserId = user.Id;
                banner.CreatedAt = GetCurrentTime();
                db.Banners.Add(banner);
                db.SaveChanges();
                // TempData outlives the redirect for one read, so Index can report the addition.
                TempData["bannerAdded"] = "success";
                // Redirecting after a successful save keeps a browser refresh from posting the
                // banner again.
                return RedirectToAction("Index", new { active = true });
            }
            // On invalid input the form is shown again with the entered values and validation
            // messages.
            return View(banner);
        }
    }
}
