/*
 * Saves an edited package posted from the admin edit form. The signed-in user is checked first:
 * admins get every menu flag in ViewBag, active staff with package rights get only the flags their
 * own permissions grant, and anyone else is redirected away. A valid model has its update time
 * stamped and its limits defaulted, is saved as modified, and leads back to the list with a
 * success flag; an invalid model redisplays the form.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Name,Price,UnitPrice,IsActive,Description,IsLimited,MaxOfferLimit,AdLimit,MaxAdLimit,CreatedAt,UpdatedAt,ShowToAll,Days,UserId")] Packages packages)
        {
            ApplicationUser loginUser = getLoginUser();
            // A null user means nobody is signed in, so the request goes to Login.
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
                    // Inactive staff are logged out before the permission check, and staff without
                    // package rights are sent home.
                    if (!loginUser.IsActive)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!loginUser.PackageManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Flags are set only when true, so the view sees an unset value for missing
                    // rights; InvoiceManagement and OfferRequestManagement are never set for
                    // staff.
                    if (loginUser.AdManagement)
                        ViewBag.AdManagement = true;
                    if (loginUser.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (loginUser.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (loginUser.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (loginUser.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (loginUser.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (loginUser.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (loginUser.VendorManagement)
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
            // ViewBag is filled before validation so that the redisplayed form at the end still
            // has its menu data.
            if (ModelState.IsValid)
            {
                packages.UpdatedAt = GetCurrentTime();
                // An unlimited package stores 100: posting MaxOfferLimit 5 with IsLimited false
                // saves 100.
                if(!packages.IsLimited)
                {
                    packages.MaxOfferLimit = 100;
                }
                if (!packages.AdLimit)
                {
                    packages.MaxAdLimit = 100;
                }
                
                // Marking the detached object Modified updates every column from the posted values
                // without loading the row first.
                db.Entry(packages).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // TempData survives the redirect, so the Index view can show the success message
                // once.
                TempData["editpackage"] = "success";
                return RedirectToAction("Index", new { status = true });
            }

            return View(packages);
        }
    }
}
