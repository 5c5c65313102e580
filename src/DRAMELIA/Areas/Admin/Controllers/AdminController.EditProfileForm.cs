/*
 * Serves the admin-area profile edit page. It finds the signed-in user and sets ViewBag flags that
 * pick which management sections the view offers. It then reloads that user's record and pre-fills
 * an edit model with name, address, email and phone. Admins get every flag, staff get only the
 * flags their own permission booleans allow, and any other signed-in user is sent home.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Rotativa;
using DRAMELIA.Models;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Security;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        public ActionResult EditProfile()
        {
            // A null result counts as not signed in and falls through to the final branch, which
            // redirects to the login page.
            var loggedInUser = getLoginUser();
            if(loggedInUser!=null)
            {
                if(loggedInUser.LoginType==userType.admin)
                {
                    // LoginType is set only for admins, so in the staff path it stays unset.
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loggedInUser.DisplayName;
                    ViewBag.Image= loggedInUser.ImageUrl;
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
                else if (loggedInUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before any ViewBag value is set.
                    if (!loggedInUser.IsActive)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    ViewBag.DisplayName = loggedInUser.DisplayName;
                    ViewBag.Image = loggedInUser.ImageUrl;
                    // Flags whose permission is false are left unset rather than set to false.
                    if (loggedInUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loggedInUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loggedInUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loggedInUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    
                    // InvoiceManagement and OfferRequestManagement are set only in the admin
                    // branch above.
                    if (loggedInUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (loggedInUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (loggedInUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (loggedInUser.VendorManagement)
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
            // Reached only by an admin or an active staff user. The record is read again from
            // db.Users by Id, and the model's four fields come from that read.
            ApplicationUser user = db.Users.Find(loggedInUser.Id);
            EditProfileViewModel profile = new EditProfileViewModel()
            {
                DisplayName=user.DisplayName,
                Address=user.Address,
                Email=user.Email,
                Phone=user.PhoneNumber
            };
            return View(profile);
        }

    }
}
