/*
 * Handles a posted request to switch off one offer category. It first checks the signed-in user
 * and fills the ViewBag menu flags. Admins get every flag. Staff must be active and hold
 * category-management rights. Any other user type is sent home, and no user at all is sent to
 * login. Only after these checks does it check the id, load the category, mark it inactive with a
 * fresh update time, save, and redirect to Index with status=false.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using System.Net;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System.Security.Cryptography;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {

        /// <summary>
        /// Accepts only POST requests with a valid antiforgery token, so a plain link or a
        /// cross-site form cannot trigger the change.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult BlockCategory(int? id)
        {
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins pass without further checks and get every management flag set to true.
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
                    // An inactive staff account is redirected to the LogOut action instead of
                    // being allowed to continue.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without category-management rights are sent home, since that right is
                    // what permits this action.
                    if (!loginUser.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Staff flags are set only when true, so a missing ViewBag entry stands for a
                    // section the user may not use.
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

            // The id is checked only after authorization, so an unauthorized caller is redirected
            // before any id lookup happens.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks up by primary key. For example, id 7 loads category 7 or gives null,
            // which is answered with 404.
            OfferCategory offerCategory = db.OfferCategories.Find(id);
            if (offerCategory == null)
            {
                return HttpNotFound();
            }
            // The category is disabled by clearing IsActive and stamping UpdatedAt, not by
            // deleting the row.
            offerCategory.IsActive = false;
            offerCategory.UpdatedAt = GetCurrentTime();
            // Marking the entry Modified makes SaveChanges write it as an update.
            db.Entry(offerCategory).State = EntityState.Modified;
            db.SaveChanges();
            return RedirectToAction("Index", new { status = false });
        }
    }
}
