/*
 * Renders the active-package list, adding sign-in details to ViewBag when a user is logged in.
 * Index loads the user through the controller's single database context, redirects inactive
 * accounts to log out, and sets a login-type label; anonymous visitors get the same list. Dispose
 * releases the context.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Controllers
{
    public class PackageController : Controller
    {
        private ApplicationDbContext db = new ApplicationDbContext();

        public ActionResult Index()
        {
            var user = getLoginUser();
            if (user!=null)
            {
                if(user.IsActive == false)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                else
                {
                    ViewBag.IsLogin = "LoggedIN";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.ImageAddress = user.ImageUrl;
                    // The type checks are independent; a type matching none of them leaves
                    // LoginType and UserId unset.
                    if (user.LoginType == userType.vendor)
                    {
                        ViewBag.LoginType = "Vendor";
                        ViewBag.UserId = user.Id;
                    }
                    if(user.LoginType == userType.customer)
                    {
                        ViewBag.LoginType = "Customer";
                    }

                    if (user.LoginType == userType.vendorEmployee)
                    {
                        ViewBag.LoginType = "vendorEmployee";
                        // Vendor employees get the id of the account that created them, not their
                        // own id.
                        ViewBag.UserId = user.CreatedBy;
                    }
                }
            }

            // Every active package is listed, with no filtering by the signed-in user.
            List<Packages> packages = db.Packages.Where(p => p.IsActive == true).ToList();

            return View(packages);
        }

        private ApplicationUser getLoginUser()
        {
            // A null id means nobody is signed in.
            string userId = User.Identity.GetUserId();
            if (userId != null)
            {
                // If no user row matches the id, Index treats the visitor as anonymous.
                var user = db.Users.Find(userId);
                return user;
            }
            return null;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is released only when managed resources are being disposed.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
