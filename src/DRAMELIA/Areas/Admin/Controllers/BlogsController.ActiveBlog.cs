/*
 * Reactivates a blog post from the admin area after checking the signed-in user's role and
 * permissions. The user comes from getLoginUser and fills ViewBag with display data and menu
 * flags. The blog is then loaded from the controller's db context, marked active and timestamped,
 * and saved. The action redirects to Index with a success flag in TempData. Role checks run before
 * the id is validated, so a signed-out request without an id gets a login redirect rather than a
 * 400.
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
        /// <summary>
        /// The form posting here must include the anti-forgery token, and plain GET links cannot
        /// reach this action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActiveBlog(int? id)
        {
            // A null user means nobody is signed in, which leads to the login redirect in the
            // final else branch.
            ApplicationUser loginUser = getLoginUser();
            if (loginUser != null)
            {
                // Admins get every menu flag set to true, whatever their individual permission
                // fields hold.
                if (loginUser.LoginType == userType.admin)
                {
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
                    // Inactive staff are logged out before any permission is looked at.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Only a value of exactly true grants access. Any other value sends the user
                    // to the public home page.
                    if (loginUser.BlogsManagement != true)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Flags are set only where the permission is true. The rest stay unset in
                    // ViewBag, so the view reads them as null.
                    if (loginUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement == true)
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
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Find looks the blog up by primary key. An unknown id gives null and then a 404.
            Blog blog = db.Blogs.Find(id);
            if (blog == null)
            {
                return HttpNotFound();
            }
            // Activating a blog that is already active still succeeds and refreshes UpdatedAt.
            blog.IsActive = true;
            blog.UpdatedAt = GetCurrentTime();
            // Marking the whole entity Modified makes the save write all of its columns, not only
            // the two that changed.
            db.Entry(blog).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            TempData["blogActivation"] = "success";
            // status = true is passed through to Index along with the TempData flag, which
            // holds for the next request.
            return RedirectToAction("Index", new { status = true });
        }
    }
}
