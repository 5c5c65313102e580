/*
 * Lets vendors and vendor employees list and publish ads that use up the ad allowance of an
 * approved package. Each action loads the signed-in user through getLoginUser, sends inactive
 * users to log out and anonymous ones to Login, and fills ViewBag with display data. A vendor
 * employee works on the account in its CreatedBy field, while other users work on their own Id.
 * Index and the GET Create check for an approved VendorPackages row; the POST Create saves the
 * thumbnail, takes one AdLeft from the first package with room, saves the ad, then stores an admin
 * notification and pushes it through NotificationHub. Messages pass between actions in TempData,
 * and all database work goes through the one context field, released in Dispose.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Controllers
{
    public class AdManagementController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by the actions and the helpers below.
        /// Package rows loaded through it are changed in place, marked Modified and written with
        /// SaveChanges.
        /// </summary>
        ApplicationDbContext db = new ApplicationDbContext();

        // GET: Ads
        public ActionResult Index()
        {

            // Only an active vendor or vendor employee gets past this block. Customers and any
            // other login type are sent to the shop.
            var user = getLoginUser();
            if (user != null)
            {
                if(!user.IsActive){
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor)
                    ViewBag.LoginType = "Vendor";
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                    return RedirectToAction("Shop", "Home");
                }
                else if (user.LoginType == userType.vendorEmployee)
                    ViewBag.LoginType = "vendorEmployee";
                else
                    return RedirectToAction("Shop", "Home");
                ViewBag.UserId = user.Id;

            }
            else
                return RedirectToAction("Login", "Account");

            // Each TempData key set by Create or by a failed check is copied into ViewBag and
            // removed, so its message shows once. For cannotUpload only the key's presence
            // matters, not the text stored in it.
            if (TempData["publishAd"] != null)
            {
                ViewBag.publishAd = "success";
                TempData.Remove("publishAd");
            }

            if (TempData["cannotUpload"] != null)
            {
                ViewBag.cannotUpload = "You cannot upload more ads";
                TempData.Remove("cannotUpload");
            }
            if (TempData["itemId"] != null)
            {
                ViewBag.ItemId = TempData["itemId"].ToString();
                TempData.Remove("itemId");
            }
            if (TempData["errorMessage"] != null)
            {
                ViewBag.errorMessage = TempData["errorMessage"].ToString();
                TempData.Remove("errorMessage");
            }
            if (user.LoginType == userType.vendorEmployee)
            {

                // A vendor employee sees the active ads of the account in CreatedBy, not ads tied
                // to its own Id.
                var ads = db.Ads.Where(u => u.UserId == user.CreatedBy&& u.IsActive==true);


                // The loop only records whether the list has any rows. One approved package is
                // enough to show the ads, whatever its AdLeft; with none, the user goes to
                // MyAccount with an error message.
                var packageResult = db.VendorPackages.Where(x => x.UserId == user.CreatedBy && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                bool flag = false;
                foreach (var item in packageResult)
                {
                    flag = true;
                }
                if (!flag)
                {
                    TempData["errorMessage"] = "You don't have any active package";
                    return RedirectToAction("MyAccount", "Home");
                }
                return View(ads.ToList<Ads>());
            }
            else
            {
                var packageResult = db.VendorPackages.Where(x => x.UserId == user.Id && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                bool flag = false;
                foreach (var item in packageResult)
                {
                    flag = true;
                }
                if (!flag)
                {
                    TempData["errorMessage"] = "You don't have any active package";
                    return RedirectToAction("MyAccount", "Home");
                }
                var ads = db.Ads.Where(u => u.UserId == user.Id && u.IsActive == true);
                return View(ads.ToList<Ads>());
            }

        }

        // GET: Ads/Create
        public ActionResult Create()
        {

            var user = getLoginUser();
            if (user != null)
            {
                if (!user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                    ViewBag.LoginType = "Customer";
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
                return RedirectToAction("Login", "Account");

            // Unlike Index, this action does not redirect a customer. Any type other than vendor
            // employee falls to the else branch and is checked against its own packages.
            if (user.LoginType == userType.vendorEmployee)
            {
                var packageResult = db.VendorPackages.Where(x => x.UserId == user.CreatedBy && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                bool flag = false;
                // The loop stops at the first approved package whose AdLeft is exactly zero and
                // returns to Index with cannotUpload. For example, packages with AdLeft 0 and then
                // 5, in that order, stop at the first one. A null AdLeft is not equal to zero, so
                // that package passes.
                foreach (var item in packageResult)
                {
                    if (item.Status == VendorPackages.InvoiceStatus.approved)
                    {
                        flag = true;
                        if (item.AdLeft == 0)
                        {
                            TempData["cannotUpload"] = "error";
                            return RedirectToAction("Index");
                        }

                    }
                }
                if (!flag)
                {
                    TempData["errorMessage"] = "You don't have any active package";
                    return RedirectToAction("MyAccount", "Home");
                }
            }
            else
            {
                var packageResult = db.VendorPackages.Where(x => x.UserId == user.Id && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                bool flag = false;
                foreach (var item in packageResult)
                {
                    if (item.Status == VendorPackages.InvoiceStatus.approved)
                    {
                        flag = true;
                        if (item.AdLeft == 0)
                        {
                            TempData["cannotUpload"] = "success";
                            return RedirectToAction("Index");
                        }

                    }
                }
                if (!flag)
                {
                    TempData["errorMessage"] = "You don't have any active package";
                    // A vendor with no approved package goes to Index. Index repeats the package
                    // check and then redirects to MyAccount with its own message.
                    return RedirectToAction("Index");
                }
            }

            return View();
        }

        // POST: Ads/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Id,Title,Thumbnail,Description,ImageFile")] Ads ads)
        {

            // Bind takes only Id, Title, Thumbnail, Description and ImageFile from the form.
            // CreatedAt, UserId, InvoiceId and IsActive are set by the code below.
            var user = getLoginUser();
            if (user != null)
            {
                if (!user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                    ViewBag.LoginType = "Customer";
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
                return RedirectToAction("Login", "Account");
            if (user.LoginType == userType.vendorEmployee)
            {
                if (ModelState.IsValid)
                {
                    // The image is saved before any package is checked. UploadUserImage returns
                    // null when no image decoder knows the extension, which leaves Thumbnail null.
                    if (ads.ImageFile != null)
                    {
                        ads.Thumbnail = UploadUserImage(ads.ImageFile, true, 0);
                    }
                    var packageResult = db.VendorPackages.Where(x => x.UserId == user.CreatedBy && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                    bool published = false;
                    // The first package with AdLeft above zero pays for the ad. Its count drops by
                    // one (3 becomes 2) and is saved before the ad row, whose InvoiceId points to
                    // that package. Packages at zero or below are skipped. A null AdLeft is not
                    // below zero, so such a package is used and stays null after the subtraction.
                    foreach (var item in packageResult)
                    {
                        if (item.AdLeft <= 0)
                        {
                            continue;
                        }
                        //when ad added decrement it from package ad Left
                        item.AdLeft = item.AdLeft - 1;
                        db.Entry(item).State = EntityState.Modified;
                        db.SaveChanges();

                        ads.CreatedAt = GetCurrentTime();
                        // The ad belongs to the employer account in CreatedBy, while the
                        // notification below records the employee's own Id.
                        ads.UserId = user.CreatedBy;
                        ads.InvoiceId = item.Id;
                        ads.IsActive = true;

                        db.Ads.Add(ads);
                        db.SaveChanges();
                        published = true;
                        break;
                    }
                    // No package had room, so no ad row was added. The user returns to Index,
                    // where cannotUpload shows its message.
                    if (!published)
                    {
                        TempData["cannotUpload"] = "error";
                        return RedirectToAction("Index");
                    }
                    //Add notification in DB and then to SignalR Server
                    var notification = new Notifications
                    {
                        Notification = Notifications.NotificationType.ad_added,
                        Type = Notifications.Notifiable.admin,
                        CreatedAt = GetCurrentTime(),
                        Url = "/Admin/Ads?status=true",
                        User = user.Id
                    };
                    // The notification is saved first so its Id can be put into the admin link.
                    // The count sent with the push covers every unread notification in the table,
                    // not only this user's.
                    db.Notifications.Add(notification);
                    db.SaveChanges();
                    TempData["publishAd"] = "success";
                    var url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
                    var message = "Vendor Published New Ad";
                    var count = db.Notifications.Where(p => p.ReadAt == null).Count();
                    int type = 7;
                    // The push goes out after all saves, so the unread count already includes the
                    // new notification.
                    NotificationHub.SendNotification(message, url, count.ToString(), type);
                    return RedirectToAction("Index");
                }
            }
            else
            {
                if (ModelState.IsValid)
                {
                    if (ads.ImageFile != null)
                    {
                        ads.Thumbnail = UploadUserImage(ads.ImageFile, true, 0);
                    }
                    var packageResult = db.VendorPackages.Where(x => x.UserId == user.Id && x.Status == VendorPackages.InvoiceStatus.approved).ToList();
                    bool published = false;
                    // This is the same search as for employees, except that a package with a null
                    // AdLeft takes the ad without any decrement and is never used up. A package at
                    // zero or below matches neither branch and is skipped.
                    foreach (var item in packageResult)
                    {
                        if (item.AdLeft > 0)
                        {
                            //when ad added decrement it from package ad Left
                            item.AdLeft = item.AdLeft - 1;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();

                            ads.CreatedAt = GetCurrentTime();
                            ads.UserId = user.Id;
                            ads.InvoiceId = item.Id;
                            ads.IsActive = true;

                            db.Ads.Add(ads);
                            db.SaveChanges();
                            published = true;
                            break;
                        }
                        else
                        {
                            if (item.AdLeft == null)
                            {
                                ads.CreatedAt = GetCurrentTime();
                                ads.UserId = user.Id;
                                ads.InvoiceId = item.Id;
                                ads.IsActive = true;

                                db.Ads.Add(ads);
                                db.SaveChanges();
                                published = true;
                                break;
                            }
                        }
                    }
                    if (!published)
                    {
                        TempData["cannotUpload"] = "error";
                        return RedirectToAction("Index");
                    }
                    //add notification in DB and then to SignalR server
                    var notification = new Notifications
                    {
                        Notification = Notifications.NotificationType.ad_added,
                        Type = Notifications.Notifiable.admin,
                        CreatedAt = GetCurrentTime(),
                        Url = "/Admin/Ads?status=true",
                        User = user.Id
                    };
                    db.Notifications.Add(notification);
                    db.SaveChanges();
                    TempData["publishAd"] = "success";
                    var url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
                    var message = "Vendor Published New Ad";
                    var count = db.Notifications.Where(p => p.ReadAt == null).Count();
                    int type = 7;
                    NotificationHub.SendNotification(message, url, count.ToString(), type);
                    return RedirectToAction("Index");
                }
            }

            // This line is reached only when ModelState is invalid. It shows the form again with
            // the posted values and their validation errors.
            return View(ads);
        }

        /// <summary>
        /// Saves the posted file under /img/Ads with a time suffix added to its own name and
        /// returns the site-relative path stored in Thumbnail. It returns null when the extension
        /// is not an image type. With isFirst false, it first finds the ad with the given id and
        /// deletes that ad's current thumbnail file.
        /// </summary>
        private string UploadUserImage(HttpPostedFileBase file, bool isFirst, int id)
        {
            string UniqueFileName;
            string Extension;
            string FilePath;
            Extension = Path.GetExtension(file.FileName);
            if (!IsImageExtension(Extension))
            {
                return null;
            }
            if (isFirst)
            {
                UniqueFileName = Path.GetFileNameWithoutExtension(file.FileName);
                Extension = Path.GetExtension(file.FileName);
                // The format yymmssfff gives two digits of year, then minutes, seconds and
                // milliseconds. So "photo.png" becomes "photo", then nine digits, then ".png".
                UniqueFileName = UniqueFileName + DateTime.Now.ToString("yymmssfff") + Extension;
                FilePath = "/img/Ads/" + UniqueFileName;
                // FilePath keeps the URL form that goes into the database. MapPath turns the same
                // folder into the disk path passed to SaveAs.
                UniqueFileName = Path.Combine(Server.MapPath("/img/Ads/"), UniqueFileName);
                file.SaveAs(UniqueFileName);
                return FilePath;
            }
            else
            {
                var ad = db.Ads.Find(id);
                RemoveFileFromServer(ad.Thumbnail);
                UniqueFileName = Path.GetFileNameWithoutExtension(file.FileName);
                Extension = Path.GetExtension(file.FileName);
                UniqueFileName = UniqueFileName + DateTime.Now.ToString("yymmssfff") + Extension;
                FilePath = "/img/Ads/" + UniqueFileName;
                UniqueFileName = Path.Combine(Server.MapPath("/img/Ads/"), UniqueFileName);
                file.SaveAs(UniqueFileName);
                return FilePath;
            }

        }

        /// <summary>
        /// Checks the extension against the file patterns of the installed image decoders, each a
        /// semicolon-separated list of entries such as "*.PNG". The extension ".png" becomes
        /// "*.png" and matches regardless of case. A null or empty extension returns false.
        /// </summary>
        private static bool IsImageExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return false;
            var pattern = "*" + extension;
            return ImageCodecInfo.GetImageDecoders()
                .Where(c => c.FilenameExtension != null)
                .SelectMany(c => c.FilenameExtension.Split(';'))
                .Any(e => string.Equals(e.Trim(), pattern, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps the site path to a disk path and deletes the file. It returns true only when a file
        /// existed and was removed; a null path, a missing file or a failed delete all return
        /// false, and delete exceptions are swallowed.
        /// </summary>
        private bool RemoveFileFromServer(string path)
        {
            if (path != null) { 
                var fullPath = Request.MapPath(path);

                if (System.IO.File.Exists(fullPath))
                {
                    try
                    {
                        System.IO.File.Delete(fullPath);
                        return true;
                    }
                    catch (Exception) { }
                }
            }
            return false;
        }

        //get user from identity
        private ApplicationUser getLoginUser()
        {

            // An anonymous request has no user id, so the method returns null, and each action
            // sends that to Login. Otherwise the user is loaded by key through the shared context.
            var id = User.Identity.GetUserId();
            if (id != null)
            {
                var user = db.Users.Find(id);
                return user;
            }
            return null;
        }

        //get time with proper zone
        protected DateTime GetCurrentTime()
        {
            // Used for every CreatedAt set in this controller. Server local time is converted from
            // the local zone to the zone with id "Pakistan Standard Time", so stored times follow
            // that zone whatever the server's own setting.
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            DateTime pakTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time"); // convert it to Pakistan Standard time
            return pakTime;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the shared context when the framework disposes the controller at the
                // end of the request.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
