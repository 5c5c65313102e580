/*
 * Handles the confirmed POST that retires a blog post. It first resolves the logged-in user,
 * turning away anonymous users, other login types, inactive staff and staff without blog rights.
 * For allowed users it fills ViewBag menu flags, admins getting all of them. It then soft-deletes
 * the blog by clearing IsActive, saves, and redirects to Index with a TempData flag.
 */
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        /// <summary>
        /// The POST is routed under the "Delete" action name while the method is named
        /// DeleteConfirmed.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]

        public ActionResult DeleteConfirmed(int id)
        {

            // A null user means nobody is logged in and leads to the login redirect below.
            var LoginUser = getLoginUser();
            if (LoginUser != null)
            {
                // Admins get every management flag set unconditionally.
                if (LoginUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = LoginUser.DisplayName;
                    ViewBag.Image = LoginUser.ImageUrl;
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
                else if (LoginUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before their permissions are even checked.
                    if (LoginUser.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new {area = ""});

                    // Staff without blog rights leave here, so the BlogsManagement check further
                    // down is always true when reached.
                    if (!LoginUser.BlogsManagement)
                        return RedirectToAction("Index", "Home", new { area = "" });

                    ViewBag.DisplayName = LoginUser.DisplayName;
                    ViewBag.Image = LoginUser.ImageUrl;
                    // Staff only get the flags they hold; the rest stay unset in ViewBag.
                    if (LoginUser.AdManagement)
                        ViewBag.AdManagement = true;
                    if (LoginUser.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (LoginUser.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (LoginUser.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (LoginUser.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (LoginUser.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (LoginUser.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (LoginUser.VendorManagement)
                        ViewBag.VendorManagement = true;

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

            Blog blog = db.Blogs.Find(id);

            // The row is kept; deletion only deactivates it and stamps the update time.
            blog.IsActive = false;
            blog.UpdatedAt = GetCurrentTime();
            db.Entry(blog).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // TempData survives the redirect, so Index can read this flag once.
            TempData["expireblog"] = "success";
            return RedirectToAction("Index",new { status = true });
        }
    }
}
