/*
 * Builds the admin-area profile page for the signed-in user, sending that user to the view as its
 * model along with ViewBag flags for each section the user may manage. The user comes from
 * getLoginUser, and the branch taken depends on whether it is null, admin, staff or some other
 * type. Only admins and active staff reach the view; every other case redirects to a root-area
 * Account or Home action.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using System.Security.Policy;
using System.Data.Entity;
using System.Net.Mail;
using System.Data.Entity.Validation;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {

        /// <summary>
        /// Checks run in the order null, admin, staff, so an admin account is never tested for
        /// IsActive.
        /// </summary>
        public ActionResult MyProfile()
        {
            ApplicationUser loginUser = getLoginUser();

            //check if not null
            if (loginUser != null)
            {
                // Admins get every section flag, including InvoiceManagement and
                // OfferRequestManagement, which the staff branch never sets.
                if (loginUser.LoginType == userType.admin)
                {
                    // LoginType is set only for admins, so for staff the view reads it as null.
                    ViewBag.LoginType = "Admin"; // sending user type
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    //Data manipulation for dashboard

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

                    //inactive staff are logged out
                    if (!loginUser.IsActive)
                    {
                        // Inactive staff leave before any ViewBag value is set.
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }


                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    //checking what user can see
                    if (loginUser.AdManagement)
                    {
                        // Each staff flag is set only when the matching permission on the user is
                        // true; an unset flag stays absent from ViewBag and reads as null, not
                        // false.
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
                //if not staff nor admin redirect to home page
                else
                {
                    // Any login type other than admin or staff ends here.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                //if not authorized
                return RedirectToAction(actionName: "Login", controllerName: "Account", routeValues: new { area = "" });
            }

            // Reached only through the admin branch or by active staff.
            return View("Myprofile", loginUser);
        }
    }
}
