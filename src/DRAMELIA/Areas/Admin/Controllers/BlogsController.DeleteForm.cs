/*
 * Shows one blog on the admin Delete page, after checking that the current user may manage blogs.
 * Admins get every menu flag set in ViewBag, while staff need blog rights and get only the flags
 * they hold. Anyone else is redirected, and a missing or unknown id returns 400 or 404 before the
 * view renders.
 */
using Rotativa;
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        /// <summary>
        /// The id is nullable so a request without one still reaches this method and gets a 400
        /// below.
        /// </summary>
        public ActionResult Delete(int? id)
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
                    // Only admins get LoginType set in ViewBag; the staff branch leaves it unset.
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
                else if (user.LoginType == userType.staff && user.BlogsManagement)
                {
                    // Staff reach this branch only with BlogsManagement. Each other flag is set
                    // only when the matching permission is true, so the rest stay absent from
                    // ViewBag.
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;

                    if (user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (user.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (user.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // A logged-in user without access goes to the public Home page; Area = ""
                    // leaves the Admin area.
                    return RedirectToAction("Index", "Home", new { Area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { Area = "" });
            }
            // Access is checked before the id, so an unauthorized request is redirected even when
            // its id is missing or bad.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the blog up by key and only reads it; nothing is removed here.
            Blog blog = db.Blogs.Find(id);
            if (blog == null)
            {
                return HttpNotFound();
            }
            return View(blog);
        }
    }
}
