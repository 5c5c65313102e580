/*
 * Handles a POST that demotes a user to the ordinary vendor level. It first resolves the logged-in
 * user and decides access by login type. Admins get every management flag in ViewBag. Active staff
 * holding vendor-management rights get only the flags they hold. Everyone else is redirected away.
 * Only after these checks does it load the target user by id, reset Level and UpdatedAt, save, and
 * redirect to the active vendor list with a TempData marker.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using Rotativa;
using System.ComponentModel.DataAnnotations;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by the actions of this partial class, so
        /// entities loaded here are tracked by it until saved.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // POST: Admin/Admin/DecreaseLevelVender/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DecreaseLevelVender(string id)
        {
            ApplicationUser loginUser = getLoginUser();
            // A null login means no signed-in user, which leads to the Login redirect in the final
            // else branch.
            if (loginUser != null)
            {

                if (loginUser.LoginType == userType.admin)
                {

                    // Admins get every flag set to true regardless of their own stored permission
                    // fields.
                    ViewBag.Panel = "Admin";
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
                    // Inactive staff are logged out before their permissions are checked.
                    if (loginUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Vendor management is the permission this action requires, so staff without
                    // it are sent home.
                    if (!loginUser.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Only flags the staff member holds are set; the rest stay absent from
                    // ViewBag.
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
                    // Any login type other than admin or staff is sent home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            ApplicationUser user = db.Users.Find(id);
            TimeZoneInfo mountainTime = TimeZoneInfo.FindSystemTimeZoneById("US Mountain Standard Time");
            user.UpdatedAt = System.DateTime.Now;
            user.Level = VendorVM.VendorLevel.ordinary;
            // Marking the entry Modified makes SaveChanges write the whole entity, not just the
            // two changed properties.
            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();
            // TempData survives the redirect so the vendor list can show the result once.
            TempData["decreaselevel"] = "success";
            return RedirectToAction("ViewVender", new { active = true });
        }
    }
}
