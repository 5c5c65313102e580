/*
 * Shows an offer's delete confirmation page and, on the posted confirmation, soft-deletes the
 * offer by marking it inactive rather than removing the row. Both actions first run the same
 * access gate. With no logged-in user they go to Login. Admins get every menu flag. Staff must be
 * active and hold OfferManagement and get only the flags they were granted. Any other login type
 * goes to Home. Only after the gate passes do they touch the offer through the controller's db
 * context.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        // GET: Admin/Offer/Delete/5
        public ActionResult Delete(int? id)
        {
            // A null user skips every check below and is sent to the Account Login action at the
            // end of this chain.
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every menu flag, including InvoiceManagement, OfferRequestManagement
                // and the LoginType label, none of which the staff branch sets.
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
                    // An inactive staff account is logged out before its permissions are looked
                    // at.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    else if (!loginUser.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    else
                    {
                        // Flags not set here stay null in ViewBag, so the view sees only the
                        // sections this staff member holds.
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
                        // OfferManagement is already known to be true at this point, so this flag
                        // is always set for staff who reach here.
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
                }
                else
                {
                    // Users who are neither admin nor staff are sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // This runs only after the access gate, so an unauthorized user is redirected even
            // when no id is given.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Looks the offer up by primary key, and a missing row gives a 404 instead of an empty
            // view.
            Offers offers = db.Offers.Find(id);
            if (offers == null)
            {
                return HttpNotFound();
            }
            return View(offers);
        }

        /// <summary>
        /// ActionName maps this POST onto the same Delete URL as the GET, and the form must carry a
        /// valid anti-forgery token.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The gate is repeated because a POST can reach this action without going through the
            // GET page first.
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
                    if (!user.OfferManagement)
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
            Offers offers = db.Offers.Find(id);
            // This is a soft delete: the row stays in the table and is only flagged inactive, with
            // the change time stamped below.
            offers.IsActive = false;
            offers.UpdatedAt = GetCurrentTime();
            // Setting the whole entry to Modified makes SaveChanges write every column of the
            // offer, not only the two changed above.
            db.Entry(offers).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // TempData outlives the redirect for a single read, so the Index page can show a
            // success notice once.
            TempData["offerBlock"] = "success";
            // Returns to the offer list with active=true passed as a route value.
            return RedirectToAction("Index", new { active = true });
        }
    }
}
