/*
 * Serves the admin-area edit form for one blog post, but only after checking who is signed in. An
 * admin gets every menu-section flag in ViewBag. A staff member must be active and hold blog
 * rights, and then gets only the flags their own permissions grant. Any other login type is sent
 * home, and no login is sent to Login. Only once access passes is the id checked and the blog
 * loaded from db and handed to the view.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        // GET: Admin/Blogs/Edit/5
        public ActionResult Edit(int? id)
        {
            // A null result is treated as nobody being signed in and sends the request to the
            // Login action.
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                if (loginUser.LoginType == userType.admin)
                {
                    // Only the admin branch sets LoginType, and it turns on every management
                    // section for the view.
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
                    // Order matters: an inactive staff account is logged out before its blog
                    // permission is looked at, so inactive staff with blog rights still cannot
                    // reach the form.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    else if (!loginUser.BlogsManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    else
                    {
                        ViewBag.DisplayName = loginUser.DisplayName;
                        ViewBag.Image = loginUser.ImageUrl;
                        // When a permission is false the flag is simply left unset, so the view
                        // reads null for that section rather than false.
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


                }
                else
                {
                    // Any login type other than admin or staff lands here.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // The id check runs only after access is granted, so an anonymous request without an
            // id is redirected to login rather than answered with 400.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the blog up by primary key: for example, Edit/5 loads the row whose key
            // is 5. If no such row exists, null comes back and leads to the 404 below.
            Blog blog = db.Blogs.Find(id);
            if (blog == null)
            {
                return HttpNotFound();
            }
            // The loaded entity itself is the model for the edit form.
            return View(blog);
        }
    }
}
