/*
 * Handles the posted offer edit form in the admin area. It first resolves the signed-in user
 * through getLoginUser and redirects anyone who is not an admin or an active staff member with
 * offer rights. For allowed users it sets ViewBag flags that choose which management sections the
 * page shows. Only then is the bound offer checked: a valid one is stamped, saved through the
 * shared db context and followed by a redirect, while an invalid one is shown again.
 */
#region References
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Offer;
using System.Web.UI;
using DRAMELIA.Models.ViewModel;
using Rotativa;
using Microsoft.AspNet.Identity;
using System.Net.Mail;

#endregion

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        #region Update-offer
        /// <summary>
        /// The Bind list limits which form fields reach the entity. Because the whole entity is
        /// later marked Modified, every listed column, CreatedAt included, is written from the
        /// posted values.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(
       [Bind(Include = "Id,Name,Description,SalePrice,UnitPrice,IsActive,IsVerified,CategoryId,Thumbnail,CreatedAt,UpdatedAt,item,ExpiryDate,ItemLeft,InvoiceId,UserId")] Offers offers)
        {
            #region Login User
            var loginUser = getLoginUser();
            // A null user means nobody is signed in, so the request goes to the login page.
            if (loginUser != null)
            {
                #region Admin
                if (loginUser.LoginType == userType.admin)
                {
                    // Admins get every section flag. InvoiceManagement and OfferRequestManagement
                    // are set only here, never in the staff branch.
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
                #endregion
                #region Staff
                else if (loginUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before their permissions are checked.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Without offer rights a staff member cannot edit, so they are sent to the
                    // public home page.
                    if (!loginUser.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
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
                    // This is always true here, since the earlier check already returned
                    // otherwise.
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
                #endregion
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
            #endregion

            if (ModelState.IsValid)
            {
                // UpdatedAt is set on the server whatever value was posted.
                offers.UpdatedAt = DateTime.Now;
                // The offer is attached as Modified without loading the stored row, so the update
                // matches only by Id.
                db.Entry(offers).State = EntityState.Modified;
                db.SaveChanges();
                // TempData carries the success flag across the redirect to Index.
                TempData["editoffer"] = "success";
                return RedirectToAction("Index", new { active = true });
            }
            // The category dropdown is not posted back, so it is rebuilt with the offer's current
            // category selected.
            ViewBag.CategoryId = new SelectList(db.OfferCategories, "Id", "Name", offers.CategoryId);
            return View(offers);
        }
        #endregion
    }
}
