/*
 * Serves the admin-area pages that show the edit form for an existing offer category and that
 * create new offer categories. Every action first gets the signed-in user from getLoginUser and
 * gates access: admins get every management flag, active staff need CategoryManagement and get
 * only the flags matching their own permissions, and anyone else is redirected. The flags, display
 * name and image go into ViewBag for the page to read. After the gate, the actions load data from
 * the controller's db context, and the POST action stores a new category with an optional uploaded
 * thumbnail.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System;
using System.Data.Entity;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {
        // GET: Admin/OfferCategories/Edit/5
        public ActionResult Edit(int? id)
        {
            // A null user means nobody is signed in, which leads to the Login redirect at the
            // bottom of this chain.
            var user = getLoginUser();
            if (user != null)
            {
                // Admins get all ten flags set to true, including InvoiceManagement and
                // OfferRequestManagement, which the staff branch never sets; LoginType "Admin" is
                // also written only here.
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
                    // Deactivation is checked before permissions, so an inactive staff member is
                    // logged out even if they still hold CategoryManagement.
                    if (user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Category pages require this permission; staff without it are sent to the
                    // public home page.
                    if (!user.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Flags are only ever set to true, never false, so for a permission the user
                    // lacks the ViewBag entry stays unset and reads as null in the view.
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
                    // Any LoginType other than admin or staff is turned away.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // The id check runs after the access gate, so a visitor who is not signed in is
            // redirected to Login rather than getting 400 Bad Request.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the category up by primary key and yields null when no row matches, which
            // becomes a 404 below.
            OfferCategory offerCategory = db.OfferCategories.Find(id);
            if (offerCategory == null)
            {
                return HttpNotFound();
            }
            // The dropdown lists offer subcategories by Id with Name as the label, and passes the
            // category's current SubCategoryId so that entry is preselected.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name", offerCategory.SubCategoryId);
            return View(offerCategory);
        }

        // GET: Admin/OfferCategories/Create
        public ActionResult Create()
        {
            // Same access gate as Edit: admins get every flag, active staff with
            // CategoryManagement get their own flags, others are redirected.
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
                    if (!user.CategoryManagement)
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
            // No selected value is given here, since a new category has no subcategory yet.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name");
            return View();
        }

        /// <summary>
        /// The anti-forgery token must match the one issued with the form. Bind limits model
        /// binding to Name, SubCategoryId, Description and ImageFile, so UserId, CreatedAt and
        /// Thumbnail are filled only by the code below.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Name,SubCategoryId,Description,ImageFile")] OfferCategory offerCategory)
        {
            // The gate is repeated on the POST, so a direct post skips none of the checks made
            // when the form was shown.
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
                    if (!user.CategoryManagement)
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
            // Validation follows the model's rules; when it fails nothing is saved and the form is
            // shown again.
            if (ModelState.IsValid)
            {
                if (offerCategory.ImageFile != null)
                {
                    // The Thumbnail value comes from UploadUserImage; when no file was posted,
                    // Thumbnail is left as bound, which means unset because it is not in the Bind
                    // list.
                    offerCategory.Thumbnail = UploadUserImage(offerCategory.ImageFile, true, 0);
                }
                // The new category is recorded as owned by the signed-in user, with the creation
                // time taken from GetCurrentTime.
                offerCategory.UserId = user.Id;
                offerCategory.CreatedAt = GetCurrentTime();
                db.OfferCategories.Add(offerCategory);
                // SaveChanges writes the insert. TempData keeps the success marker across the
                // redirect to Index, which also gets status=true.
                db.SaveChanges();
                TempData["createcategory"] = "success";
                return RedirectToAction("Index", new { status = true });
            }
            // ViewBag does not survive between requests, so the dropdown is rebuilt with the
            // posted SubCategoryId preselected and the form is shown again with the values
            // entered.
            ViewBag.SubCategoryId = new SelectList(db.OfferSubCategories, "Id", "Name", offerCategory.SubCategoryId);
            return View(offerCategory);
        }
    }
}
