/*
 * Serves the admin-area banner edit form: it checks the signed-in user, fills ViewBag with the
 * display name, image and the management flags the view uses, then loads the banner by id. Admins
 * get every flag, active staff get only the flags their own permissions grant, and every other
 * case ends in a redirect before the database is touched.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        public ActionResult Edit(int? id)
        {
            // A null user means nobody is signed in, so control falls to the login redirect at the
            // end of this chain.
            var user = getLoginUser();
            if (user != null)
            {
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
                    // An inactive staff member is sent to log out instead of seeing the form, and
                    // nothing further is put in the ViewBag.
                    if(user.IsActive == false)
                    {
                        return RedirectToAction("LogOut","Account", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each flag is set only when the permission equals true; any other value
                    // leaves that ViewBag entry unset, which reads as null in the view. LoginType
                    // is not set for staff.
                    if(user.AdManagement == true)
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
                    // Any login type other than admin or staff goes to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
                // The id checks run only after the access checks, so a visitor who is not signed
                // in is redirected even when the id is missing.
                if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the banner up by primary key; an id with no matching row leads to the 404
            // below.
            Banner banner = db.Banners.Find(id);
            if (banner == null)
            {
                return HttpNotFound();
            }
            return View(banner);
        }
    }
}
