/*
 * Handles the posted confirmation of a package delete in the admin area. It first checks the
 * signed-in user's role and permissions and sets the ViewBag menu flags. It then marks the package
 * inactive instead of removing its row. Finally it redirects to the list with a success flag in
 * TempData.
 */
namespace DRAMELIA.Areas.Admin.Controllers {
    using DRAMELIA.Models;
    using DRAMELIA.Models.Offer;
    using DRAMELIA.Models.Package;
    using System;
    using System.Data.Entity;
    using System.Web;
    using System.Web.Mvc;

    public partial class PackagesController : Controller {
        /// <summary>
        /// ActionName routes POSTs for Delete to this method, and the form must carry the
        /// anti-forgery token for the request to reach this body.
        /// </summary>
        [HttpPost, ActionName("Delete"), ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id) {
            // A null user means nobody is signed in, so the request goes to the login page
            // instead.
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null) {
                // Admins get every menu flag set to true without any per-permission check.
                if (loginUser.LoginType == userType.admin) {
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
                } else {
                    // The order matters: non-staff go home first, then inactive staff are logged
                    // out, then staff without package rights go home. For example, inactive staff
                    // who hold PackageManagement are still logged out.
                    if (loginUser.LoginType != userType.staff) {
                        return RedirectToAction("Index", "Home", new { Area = "" });
                    }
                    if (!loginUser.IsActive) {
                        return RedirectToAction("LogOut", "Account", new { Area = "" });
                    }
                    if (!loginUser.PackageManagement) {
                        return RedirectToAction("Index", "Home", new { Area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Only the flags this staff member holds are set, so the others stay unset in
                    // ViewBag.
                    if (loginUser.AdManagement) {
                        ViewBag.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement) {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement) {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement) {
                        ViewBag.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement) {
                        ViewBag.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement) {
                        ViewBag.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement) {
                        ViewBag.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement) {
                        ViewBag.VendorManagement = true;
                    }
                }
            } else {
                return RedirectToAction("Login", "Account", new { Area = "" });
            }
            // The row is kept. IsActive is set to false and UpdatedAt is refreshed, and marking
            // the entry Modified makes SaveChanges write the whole entity back.
            Packages packages = db.Packages.Find(id);
            packages.IsActive = false;
            packages.UpdatedAt = GetCurrentTime();
            db.Entry(packages).State = EntityState.Modified;
            db.SaveChanges();
            // TempData survives the redirect, so Index can read this result on the next request.
            TempData["expirepackage"] = "success";
            return RedirectToAction("Index", new { status = true });
        }
    }
}
