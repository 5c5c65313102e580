/*
 * Marks a user as a star-level vendor in response to a posted, anti-forgery-checked request. The
 * caller is first resolved through getLoginUser: admins get every navbar flag, staff must be
 * active and hold the vendor-management right and get only the flags matching their own rights,
 * and anyone else is redirected away. The target user is then loaded by id, stamped, given the
 * star level and saved. A TempData flag is set, and the response redirects to ViewVender.
 */
using DRAMELIA.Areas.Admin;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.Owin.Security;
using System.Security.Claims;
using System.Web.Routing;
using DRAMELIA.Areas.Admin.ViewModel;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditVender(string id)
        {
            // A null result means nobody is logged in, which leads to the redirect to the login
            // page below.
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // For admins, every navbar management flag is set to true.
                if (loginUser.LoginType == userType.admin)
                {
                    //___________________  Menu NavBar******************************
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
                    // Inactive staff are logged out before any permission is checked.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without the vendor-management right are sent home and never reach the
                    // update.
                    if (!loginUser.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Each flag is set only when the staff member holds that right, so missing
                    // rights leave the ViewBag entry unset.
                    if (loginUser.AdManagement)
                        ViewBag.AdManagement = true;
                    if (loginUser.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (loginUser.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (loginUser.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (loginUser.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (loginUser.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (loginUser.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (loginUser.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    // Any login type other than admin or staff is turned away.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // Find looks the user up by primary key using the posted id.
            var user = db.Users.Find(id);
            TimeZoneInfo mountainTime = TimeZoneInfo.FindSystemTimeZoneById("US Mountain Standard Time");
            user.UpdatedAt = DateTime.Now;
            // The level becomes star whatever it was before, so repeating the post leaves it at
            // star.
            user.Level = ViewModel.VendorVM.VendorLevel.star;

            // Marking the entry Modified makes SaveChanges write the entity's columns back in a
            // single update.
            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();

            // TempData keeps this value across the redirect, so the next request can read it.
            TempData["levelmessage"] = "success";

            return RedirectToAction("ViewVender", new { active = true });
        }
    }
}
