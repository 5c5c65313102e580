/*
 * Lists the blogs owned by the signed-in user in the admin area, split into active and expired by
 * a route flag. Index first resolves the user through the shared database context, then fills
 * ViewBag with the display name, image and sidebar permission flags for admin or staff accounts.
 * Any other case ends in a redirect. One-shot TempData messages are then copied into ViewBag.
 * Helpers store uploaded blog thumbnails under /img/Blog/, replacing an existing file when one is
 * given, and the context is disposed together with the controller.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BlogsController : Controller
    {
        // GET: Blogs
        public ActionResult Index(bool status)
        {
            // Null here means no authenticated user id, or no matching user row; that case falls
            // through to the redirect to Login.
            ApplicationUser login_user = getLoginUser();
            if (login_user != null)
            {
                // Admins get every sidebar flag set to true, and they are the only accounts that
                // get a LoginType value.
                if (login_user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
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
                else if (login_user.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before their permissions are checked.
                    if (!login_user.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without blog rights are sent home, so the BlogsManagement check below
                    // is always true when it is reached.
                    if (!login_user.BlogsManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                    // Flags are set only when the permission is granted, so a missing entry reads
                    // as null in the view rather than false.
                    if (login_user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (login_user.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (login_user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (login_user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (login_user.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (login_user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (login_user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (login_user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any LoginType other than admin or staff is sent to the public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // With status true the title is "Active"; with status false it is "Expire". The same
            // value filters the query below.
            if (status)
            {
                ViewBag.Title = "Active";
            }
            else
            {
                ViewBag.Title = "Expire";
            }
            // Each message is removed after being copied, so it shows only once.
            if (TempData["createblog"] != null)
            {
                ViewBag.CreateBlog = TempData["createblog"].ToString();
                TempData.Remove("createblog");
            }
            if (TempData["editblog"] != null)
            {
                ViewBag.EditBlog = TempData["editblog"].ToString();
                TempData.Remove("editblog");
            }
            if (TempData["expireblog"] != null)
            {
                ViewBag.ExpireBlog = TempData["expireblog"].ToString();
                TempData.Remove("expireblog");
            }
            if (TempData["blogActivation"] != null)
            {
                ViewBag.blogActivation = TempData["blogActivation"].ToString();
                TempData.Remove("blogActivation");
            }
            // Rows are filtered by both status and owner, so admins also see only blogs whose
            // UserId matches their own.
            return View(db.Blogs.Where(b => b.IsActive == status && b.UserId == login_user.Id).ToList());
        }

        /// <summary>
        /// Shared by every action and helper in the controller, and released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        /// <summary>
        /// Returns the site-relative URL of the saved file. When isFirst is false, id must match an
        /// existing blog, because its old thumbnail is deleted first.
        /// </summary>
        private string UploadUserImage(HttpPostedFileBase file, bool isFirst, int id)
        {
            if (isFirst)
            {
                string _FileName = Path.GetFileNameWithoutExtension(file.FileName);

                string _Extension = Path.GetExtension(file.FileName);

                // The format gives a two-digit year, minutes, seconds and milliseconds; "mm" is
                // minutes, not month. For example, cover.jpg saved at minute 42, second 07 and
                // millisecond 123 becomes cover + YY + 4207123 + .jpg.
                _FileName = _FileName +  DateTime.Now.ToString("yymmssfff") + _Extension;

                // The URL form is what gets returned; the mapped physical path below is used only
                // for writing the file.
                string _path = "/img/Blog/" + _FileName;

                _FileName = Path.Combine(Server.MapPath("/img/Blog/"), _FileName);

                file.SaveAs(_FileName);

                return _path;
            }

            else
            {
                Blog blog = db.Blogs.Find(id);

                // The boolean result is ignored, so a missing or locked old file does not stop the
                // new upload.
                RemoveFileFromServer(blog.Thumbnail);

                string _FileName = Path.GetFileNameWithoutExtension(file.FileName);

                string _Extension = Path.GetExtension(file.FileName);

                _FileName = _FileName +  DateTime.Now.ToString("yymmssfff") + _Extension;

                string _path = "/img/Blog/" + _FileName;

                _FileName = Path.Combine(Server.MapPath("/img/Blog/"), _FileName);

                file.SaveAs(_FileName);

                return _path;
            }
        }
        /// <summary>
        /// Returns true only when the file existed and was deleted. It returns false for a null
        /// path, a file that does not exist or a failed delete.
        /// </summary>
        private bool RemoveFileFromServer(string path)
        {
            if (path != null)
            {
                string fullPath = Request.MapPath(path);
                if (!System.IO.File.Exists(fullPath))
                {
                    return false;
                }
                try
                {

                    System.IO.File.Delete(fullPath);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            // Converts the server's local time to Pakistan time through the system time zone
            // database. The call throws if that zone id is not found on the host.
            DateTime pstTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return pstTime;
        }
        private ApplicationUser getLoginUser()
        {
            // Returns null when the request is not authenticated.
            string currentuserId = User.Identity.GetUserId();
            if (currentuserId != null)
            {
                ApplicationUser user = db.Users.Find(currentuserId);
                return user;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
