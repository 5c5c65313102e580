/*
 * Resolves the signed-in user from the request identity, fills ViewBag with that user's name,
 * image and role-specific fields, then passes active blogs, newest first, to the Index view. One
 * database context per controller instance serves these queries and is released in Dispose.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;


namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        ApplicationDbContext db = new ApplicationDbContext();

        ApplicationUser getLoginUser()
        {
            string userId = User.Identity.GetUserId();
            // Anonymous requests have no user id, so null is returned and Index leaves the login
            // ViewBag fields unset.
            if (userId != null)
            {
                ApplicationUser user = db.Users.Find(userId);
                return user;
            }
            else
                return null;
        }

        //get time with proper zone
        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            // Converting from the server's own zone makes the result independent of where the app
            // is hosted.
            DateTime pakTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time"); // convert it to Pakistan Standard time
            return pakTime;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        public ActionResult Index()
        {
            var user = getLoginUser();
            if (user != null)
            {

                ViewBag.IsLogin = "LoggedIN";

                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";


                    // Vendors get their own id while employees get their creator's id, so the view
                    // keys on the vendor account.
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }

            }
            // Filtering runs in the database; sorting happens in memory after ToList.
            var blogs = db.Blogs.Where(p => p.IsActive == true).ToList().OrderByDescending(p => p.CreatedAt);
            return View(blogs);
        }
    }
}
