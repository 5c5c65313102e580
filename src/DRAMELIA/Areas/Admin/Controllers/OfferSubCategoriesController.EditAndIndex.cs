/*
 * Provides the edit-save and listing actions for offer subcategories in the admin area. Both
 * actions first resolve the signed-in user through getLoginUser and turn away anyone not logged
 * in, users who are neither admin nor staff, inactive staff, and staff without category rights.
 * They then fill ViewBag flags for the view. A successful Edit leaves a marker in TempData and
 * redirects to Index with status=true. Index shows that marker once and lists only the signed-in
 * user's subcategories whose active state matches the request.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {
        // POST: Admin/OfferSubCategories/Edit/5
        // To protect from overposting attacks, enable the specific properties you want to bind to.
        // For more details, see https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Name,Description,CreatedAt,UpdatedAt,Thumbnail,ImageFile,IsActive,UserId")] OfferSubCategory offerSubCategory)
        {
            // The access checks run before ModelState is inspected, so a rejected user is
            // redirected without anything being saved.
            var user = getLoginUser();
            if (user != null)
            {
                // Admins get every flag, including InvoiceManagement and OfferRequestManagement,
                // which the staff branch never sets; LoginType is set only here.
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
                    // Inactive staff are logged out before their permissions are looked at.
                    if (user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    // Staff without CategoryManagement leave here, so the CategoryManagement check
                    // further down is always true when reached.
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
                    // Any other login type is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            if (ModelState.IsValid)
            {
                // The thumbnail is replaced only when a new file is posted; otherwise the posted
                // Thumbnail value is kept as bound.
                if (offerSubCategory.ImageFile != null)
                {
                    offerSubCategory.Thumbnail = UploadUserImage(offerSubCategory.ImageFile, true, 0);
                }
                offerSubCategory.UpdatedAt = GetCurrentTime();
                // Marking the entity Modified makes SaveChanges write every mapped column from the
                // bound object. Values not posted back, such as CreatedAt, are saved as whatever
                // the binder produced.
                db.Entry(offerSubCategory).State = EntityState.Modified;
                db.SaveChanges();
                // TempData survives the redirect, so Index can read this marker on the next
                // request.
                TempData["editsubcategory"] = "success";
                return RedirectToAction("Index", new { status = true });
            }
            // An invalid model redisplays the form, and the view still has the ViewBag values set
            // above.
            return View(offerSubCategory);
        }

        // GET: Admin/OfferSubCategories?status=true
        public ActionResult Index(bool status)
        {
            // This is the same access gate as in Edit; a change to one usually has to be made in
            // both.
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (login_user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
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
                else if (login_user.LoginType == userType.staff)
                {
                    if (login_user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!login_user.CategoryManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    if (login_user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (login_user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (login_user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (login_user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (login_user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (login_user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (login_user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (login_user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            // The success notice is shown once, and removing the key keeps it from appearing again
            // on later loads.
            if (TempData["editsubcategory"] != null)
            {
                ViewBag.EditSubCategory = TempData["editsubcategory"].ToString();
                TempData.Remove("editsubcategory");
            }
            ViewBag.Status = status;
            // With status=true only active rows are listed, and with false only inactive ones. The
            // rows are further limited to those whose UserId equals the signed-in user's Id, and
            // ToList runs the query before the view renders.
            return View(db.OfferSubCategories.Where(s => s.UserId == login_user.Id && s.IsActive == status).ToList());
        }
    }
}
