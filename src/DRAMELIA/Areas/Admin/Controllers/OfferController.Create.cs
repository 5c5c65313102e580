/*
 * Serves the admin form for creating an offer and saves the submitted offer. Both actions first
 * look up the logged-in user through getLoginUser. They then either redirect or fill ViewBag with
 * the user's name, picture and the menu flags the layout shows. The POST repeats the same check
 * because a form can be posted without going through the GET. Category and sub-category dropdowns
 * are read from the shared db context each time the form is rendered. A valid post sets the
 * server-side fields on the bound offer, saves it and redirects to the offer list.
 */
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        /// <summary>
        /// Shows the new-offer form. Which menu flags go into the ViewBag depends on the logged-in
        /// user's type; anyone who is not an admin or an active staff member with offer rights is
        /// redirected instead.
        /// </summary>
        public ActionResult Create()
        {
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every menu flag, including the invoice and offer-request flags that
                // the staff branch never sets.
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

                    // An inactive staff account is logged out before its offer rights are checked,
                    // so a deactivated user without offer rights still lands on LogOut rather than
                    // Home.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!loginUser.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    // Only staff holding offer rights reach this point. Each flag below is set
                    // only when the matching permission is true, so flags for other permissions
                    // are never assigned.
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
                else
                {

                    // Any login type other than admin or staff is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }

            }
            else
            {
                // A null user means nobody is signed in, so the request goes to the login page.
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // The dropdown lists use Id as the posted value and Name as the shown text. They are
            // built only after every redirect path has returned.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name");


            ViewBag.CategoryId = new SelectList(db.OfferCategories, "Id", "Name");

            return View();
        }

        /// <summary>
        /// The antiforgery check rejects any post that lacks the token the form rendered. Bind
        /// limits model binding to the listed fields, so ItemLeft, UserId and CreatedAt can't come
        /// from the form and are set below.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Name,Description,SalePrice,UnitPrice,IsActive,IsVerified,CategoryId,Thumbnail,item")] Offers offers)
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
                    // This is the same gate as the GET action, applied in the same order, so
                    // inactive staff are logged out before offer rights are checked.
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
            // user is non-null here because every path for a missing or unauthorised user has
            // already returned.
            if (ModelState.IsValid)
            {
                // A new offer starts with all of its items left: posting item 20 stores ItemLeft
                // 20.
                offers.ItemLeft = offers.item;
                offers.UserId = user.Id;
                offers.CreatedAt = GetCurrentTime();
                db.Offers.Add(offers);
                db.SaveChanges();
                // Redirecting after the save means a browser refresh reloads the list instead of
                // posting the form again. active=true is passed to Index as a route value.
                return RedirectToAction("Index", new { active = true });
            }
            // ViewBag does not survive between requests, so the lists are rebuilt before the form
            // is shown again with the posted values and validation errors.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name");
            ViewBag.CategoryId = new SelectList(db.OfferCategories, "Id", "Name");
            return View(offers);
        }
    }
}
