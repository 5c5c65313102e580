/*
 * Serves the admin edit form for one offer: it checks who is logged in, fills ViewBag with the
 * user's name, image and menu-permission flags, then loads the offer and a category dropdown for
 * the view. Access checks run before the id is validated, so a signed-out request with no id is
 * redirected to login instead of getting 400.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        // GET: Admin/Offer/Edit/5
        public ActionResult Edit(int? id)
        {
            var user = getLoginUser();
            if (user != null)
            {
                // Any login type other than admin or staff is sent home.
                if (user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;

                    // Admin gets every menu flag set to true in one chained assignment, including
                    // InvoiceManagement and OfferRequestManagement, which the staff branch never
                    // sets.
                    ViewBag.AdManagement = ViewBag.BlogsManagement = ViewBag.CategoryManagement = ViewBag.CustomerManagement = ViewBag.InvoiceManagement = ViewBag.OfferManagement = ViewBag.OfferRequestManagement = ViewBag.PackageManagement = ViewBag.StaffManagement = ViewBag.VendorManagement = true;
                }
                else if (user.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before their offer permission is even checked.
                    if (!user.IsActive)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!user.OfferManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;

                    // Flags are only assigned when true; unassigned ViewBag entries read as null
                    // in the view, not false.
                    if (user.AdManagement == true)
                        ViewBag.AdManagement = true;
                    if (user.BlogsManagement == true)
                        ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement == true)
                        ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement == true)
                        ViewBag.CustomerManagement = true;
                    if (user.OfferManagement == true)
                        ViewBag.OfferManagement = true;
                    if (user.PackageManagement == true)
                        ViewBag.PackageManagement = true;
                    if (user.StaffManagement == true)
                        ViewBag.StaffManagement = true;
                    if (user.VendorManagement == true)
                        ViewBag.VendorManagement = true;

                }
                else
                    return RedirectToAction("Index", "Home", new { area = "" });
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the offer up by primary key.
            Offers offers = db.Offers.Find(id);
            if (offers == null)
            {
                return HttpNotFound();
            }
            // The last argument pre-selects the offer's current category in the dropdown.
            ViewBag.CategoryId = new SelectList(db.OfferCategories, "Id", "Name", offers.CategoryId);
            return View(offers);

        }
    }
}
