/*
 * Deletes a banner from the admin area in two steps. The GET Delete action checks the signed-in
 * user, sets the ViewBag menu flags for the page, and shows the banner chosen by id for
 * confirmation. The POST action answers the same Delete URL, needs an anti-forgery token, repeats
 * the same user checks, and then marks the banner inactive instead of removing its row. In both
 * actions a missing user goes to login, an inactive staff member is logged out, and any other
 * login type goes to the public home page.
 */
using DRAMELIA.Models.Admin;
using System;
using System.Data.Entity;
using System.Net;
using System.Web.Mvc;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        /// <summary>
        /// id is nullable, so a request with no id still binds and, once access passes, gets 400
        /// below instead of a binding error.
        /// </summary>
        public ActionResult Delete(int? id)
        {
            // A null result is treated as no signed-in user and leads to the login redirect at the
            // end of this chain.
            ApplicationUser user = getLoginUser();

            if (user != null)
            {
                // Only admins get the LoginType marker, along with every menu flag, including the
                // invoice and offer-request menus.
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
                    // Inactive staff are logged out rather than sent home, so their session ends
                    // here.
                    if (user.IsActive)
                    {
                        // Unlike admins, staff get no LoginType entry in ViewBag.
                        ViewBag.DisplayName = user.DisplayName;
                        ViewBag.Image = user.ImageUrl;
                        // Menu flags are only ever set to true; a permission the staff member
                        // lacks leaves its ViewBag entry unset (null), never false. Invoice and
                        // offer-request menus are never set for staff in this action.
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
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                }
                else
                {
                    // Logged-in users who are neither admin nor staff are sent to the public home
                    // page outside the Admin area.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // Access is checked before the id, so a visitor who is not logged in is sent to login
            // even when the id is missing or unknown.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks up the primary key and may return null, which is answered with 404 below.
            Banner banner = db.Banners.Find(id);
            if (banner == null)
            {
                return HttpNotFound();
            }
            // Renders the confirmation page only; nothing is deleted by this GET action.
            return View(banner);
        }

        /// <summary>
        /// ActionName maps this method to the Delete URL, so the confirmation form posts back to
        /// the same address as the GET page under a different C# method name.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The access checks run again because this POST can be sent directly without first
            // loading the confirmation page.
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
                    // An inactive staff member is logged out before any ViewBag value is set; for
                    // an active one, only the menu flags they hold are set to true.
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
            // id is a non-nullable int, so the request must carry a value for this action to bind;
            // the banner is loaded by its primary key.
            Banner banner = db.Banners.Find(id);
            // The banner is deactivated rather than removed, so its row and data stay in the
            // table.
            banner.IsActive = false;
            banner.UpdatedAt = GetCurrentTime();
            // Marking the whole entry Modified makes SaveChanges write every mapped column, not
            // only IsActive and UpdatedAt.
            db.Entry(banner).State = EntityState.Modified;
            db.SaveChanges();
            // TempData keeps this flag for the next request, which is the redirect below, so the
            // success message can be shown once there.
            TempData["bannerDeactivation"] = "success";
            // active = true is passed to Index as a route value; the deleted banner's id is not
            // passed on.
            return RedirectToAction("Index", new { active = true });
        }
    }
}
