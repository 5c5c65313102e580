/*
 * Decides who may open the change-password page and what the admin menu shows on it. The signed-in
 * user from getLoginUser picks the path: no user goes to login, admins get every menu section,
 * active staff get only the sections their own permission flags allow, inactive staff are logged
 * out, and any other login type goes to the public home page. Only admins and active staff reach
 * the view.
 */
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;
using PagedList;
using System.Drawing;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System.Net.Http.Headers;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        public ActionResult ChangePassword()
        {
            // A null result here means no signed-in user, and that is handled by the redirect at
            // the end of this method.
            ApplicationUser applicationUser = getLoginUser();

            if(applicationUser != null)
            {
                // Admins skip the IsActive check that staff go through. They also get the
                // LoginType, InvoiceManagement and OfferRequestManagement entries, which the staff
                // branch never sets.
                if (applicationUser.LoginType == Models.userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = applicationUser.DisplayName;
                    ViewBag.Image = applicationUser.ImageUrl;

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
                else if (applicationUser.LoginType == Models.userType.staff)
                {
                    // This check must come before any ViewBag values are set, so an inactive staff
                    // account is logged out without the page being built.
                    if (applicationUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }

                    ViewBag.DisplayName = applicationUser.DisplayName;
                    ViewBag.Image = applicationUser.ImageUrl;

                    // A ViewBag entry that is not set reads as null in the view, so a false flag
                    // simply leaves that menu section out.
                    if (applicationUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }

                    if (applicationUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (applicationUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (applicationUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (applicationUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    if (applicationUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (applicationUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (applicationUser.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any login type other than admin or staff is sent to the public Home area.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                // Users who are not signed in are sent to the Account login action outside the
                // Admin area.
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // The view is only reached by an admin or an active staff user.
            return View();
        }
    }
}
