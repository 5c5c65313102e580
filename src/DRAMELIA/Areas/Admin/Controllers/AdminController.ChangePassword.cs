/*
 * Handles a posted password change in the admin area. It first resolves the logged-in user and
 * fills the ViewBag flags that decide which management sections the view shows, then changes the
 * password through the identity user manager and signs the user in again. Admins get every flag,
 * while staff get only the ones their account enables. Inactive staff are logged out, other login
 * types are sent to the home page, and a missing user is sent to login.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using System.ComponentModel.DataAnnotations;
using System.Web.UI;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        #region Actions

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async System.Threading.Tasks.Task<ActionResult> ChangePassword(ChangePasswordViewModel model)
        {
            var user = getLoginUser();
            if (user != null)
            {
                // Admins get all ten flags set to true, including InvoiceManagement and
                // OfferRequestManagement, which the staff branch never sets.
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

                    // An inactive staff account is redirected to log out before its password can
                    // be changed.
                    if (user.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });

                    }


                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;

                    // Each staff flag is set only when the matching permission is true, so a
                    // disabled permission leaves its ViewBag entry unset rather than false.
                    if (user.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (user.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (user.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (user.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (user.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (user.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (user.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (user.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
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
            // Validation runs after the ViewBag is filled, so a form returned with errors still
            // has its name, image and menu flags.
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // The identity id comes from the authenticated principal, and the old password must
            // match for the change to succeed.
            var result = await UserManager.ChangePasswordAsync(User.Identity.GetUserId(), model.OldPassword, model.NewPassword);
            if (result.Succeeded)
            {
                // Changing the password updates the user's security stamp, so the user is fetched
                // again and signed in with a fresh, non-persistent cookie to keep the current
                // session valid.
                var changedUser = await UserManager.FindByIdAsync(User.Identity.GetUserId());
                if (changedUser != null)
                {
                    await SignInManager.SignInAsync(changedUser, isPersistent: false, rememberBrowser: false);
                }
                return RedirectToAction("Index", "Admin");
            }
            // On failure the identity errors go to AddErrors and the same form is shown again with
            // the submitted model.
            AddErrors(result);
            return View(model);
        }
        #endregion
    }
}
