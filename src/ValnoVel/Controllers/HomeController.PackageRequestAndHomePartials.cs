/*
 * Handles a vendor's custom package request and serves the small partial views that build the home
 * page. The POST action needs a logged-in, active user. It saves the request under that user's Id,
 * then records an admin notification and pushes it live through NotificationHub with the current
 * unread count. Each partial action reads one table from the shared db context, sometimes filtered
 * to active rows and sorted newest first, and passes the materialized list to its partial view.
 */
using DRAMELIA;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Package;
using Microsoft.AspNet.Identity;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult PackageRequest([Bind(Include = "Id,Title,IsLimited,MaxOfferLimit,AdLimit,MaxAdLimit,Days,UserId")] PackageRequest packageRequest)
        {
           
            // With no user the caller is sent to Login, and an inactive user is logged out before
            // anything is saved.
            var user = getLoginUser();
            if (user!=null)
            {
                if (!user.IsActive) {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                // Vendors get their own Id in ViewBag.UserId, employees get their creator's Id,
                // and customers get none.
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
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
            else
            {
                return RedirectToAction("Login", "Account");
            }

            
                // Invalid input saves nothing and sends no notification, but still ends in the
                // same redirect to MyAccount.
                if (ModelState.IsValid)
                {
                    packageRequest.CreatedAt = GetCurrentTime();
                    // Overwrites any UserId posted in the form, so the saved request belongs to
                    // the logged-in user.
                    packageRequest.UserId = user.Id;
                    db.PackageRequests.Add(packageRequest);
                    db.SaveChanges();
                    TempData["addrequest"] = "success";


            Notifications notifications = new Notifications()
            {
                Notification = Notifications.NotificationType.package_custom_request,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/PackageRequests",
                User = user.Id,
            };
            db.Notifications.Add(notifications);
            // This second save must come before the URL is built, because the notification's Id is
            // assigned by the database on save.
            db.SaveChanges();

            string url = "/Admin/Admin/ReadNotification?id=" + notifications.Id + "&url=" + notifications.Url;
            string header = "Vendor Requested For Custom Package";
            // Counts unread notifications across the whole table, and this number goes out with
            // the push.
            int noteCount = db.Notifications.Where(p => p.ReadAt == null).Count();
            int logintype = 3;

            // Sends the header, the read-through link, the count and the fixed login type 3 to the
            // hub.
            NotificationHub.SendNotification(header, url, noteCount.ToString(), logintype);
                }
            return RedirectToAction("MyAccount", "Home");
        }


        public ActionResult HomePageSlider() {

            // Only active banners, newest first; ToList runs the query before the partial renders.
            var banners = db.Banners.Where(p => p.IsActive == true).OrderByDescending(p => p.CreatedAt);
            return PartialView(banners.ToList());
        }
        public ActionResult HomePageCategories()
        {
            // Every sub-category, unfiltered and in database order.
            var categories = db.OfferSubCategories;
            return PartialView(categories.ToList());
        }
        public ActionResult HomePageAds()
        {
            // Same query as LeftHomePageAds; the two differ only in which partial view renders the
            // list.
            var ads = db.Ads.Where(p => p.IsActive == true).OrderByDescending(p => p.CreatedAt);
            return PartialView(ads.ToList());
        }
        public ActionResult LeftHomePageAds()
        {
            var ads = db.Ads.Where(p => p.IsActive == true).OrderByDescending(p => p.CreatedAt);
            return PartialView(ads.ToList());
        }
        
        public ActionResult TitaniumAgency()
        {
            // Active vendors at star level; FeatureAgency uses the same filter with ordinary
            // level.
            var agencies = db.Users.Where(i => i.IsActive == true && i.LoginType == userType.vendor && i.Level == DRAMELIA.Areas.Admin.ViewModel.VendorVM.VendorLevel.star);
            return PartialView(agencies.ToList());
        }
        public ActionResult FeatureAgency()
        {
             var agencies = db.Users.Where(i => i.IsActive == true && i.LoginType == userType.vendor && i.Level == DRAMELIA.Areas.Admin.ViewModel.VendorVM.VendorLevel.ordinary);
            return PartialView(agencies.ToList());
        }

        public ActionResult SplashScreen() {
            // Whole table with no filter or ordering; SliderText works the same way.
            var splash = db.SpalshScreens;
            return PartialView(splash.ToList());
        }
        public ActionResult SliderText()
        {
            var sliderTexts = db.SliderTexts;
            return PartialView(sliderTexts.ToList());
        }
    }
}
