/*
 * Saves an edited blog post from the admin area. The logged-in user is checked first: admins get
 * every menu flag in ViewBag, active staff with blog rights get flags only for the rights they
 * hold, and everyone else is redirected. A valid post then gets an optional new thumbnail and a
 * fresh update time, is written back, and leads to the list. An invalid post shows the form again.
 */
using System;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Title,Description,Thumbnail,ImageFile,CreatedAt,UpdatedAt,UserId,Url,IsActive")] Blog blog)
        {
            var user = getLoginUser();
            if (user != null)
            {
                // Admins skip the active and rights checks that staff face.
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
                    // An inactive staff account is logged out, not just refused.
                    if (user.IsActive == false) return RedirectToAction("LogOut", "Account", new { area = "" });
                    if (!user.BlogsManagement) return RedirectToAction("Index", "Home", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    if (user.AdManagement) ViewBag.AdManagement = true;
                    // This is always true here, because the check above has already returned for
                    // staff without blog rights.
                    if (user.BlogsManagement) ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement) ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement) ViewBag.CustomerManagement = true;
                    if (user.OfferManagement) ViewBag.OfferManagement = true;
                    if (user.PackageManagement) ViewBag.PackageManagement = true;
                    if (user.StaffManagement) ViewBag.StaffManagement = true;
                    if (user.VendorManagement) ViewBag.VendorManagement = true;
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
            if (ModelState.IsValid)
            {
                // Without a new upload, Thumbnail keeps the value posted with the form.
                if (blog.ImageFile != null)
                {
                    blog.Thumbnail = UploadUserImage(blog.ImageFile, true, 0);
                }
                blog.UpdatedAt = GetCurrentTime();
                
                // Setting the state to Modified attaches the posted object and marks all of its
                // properties as changed. Posted values, including CreatedAt and UserId, overwrite
                // the stored row.
                db.Entry(blog).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();   
                // TempData lasts into the next request, so the Index page can show a success
                // message.
                TempData["editblog"] = "success";
                return RedirectToAction("Index", new { status = true });
            }
            // The ViewBag flags set above are still available when the form is shown again.
            return View(blog);
        }
    }
}
