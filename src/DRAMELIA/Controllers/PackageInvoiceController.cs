/*
 * Serves the vendor-facing pages for package invoices (VendorPackages rows). These pages list
 * invoices by status, request a new package, ask admins to deactivate, freeze or activate a
 * package or cancel such a request, mark a package expired, and show an approved invoice as a page
 * or PDF. Most actions load the signed-in user through getLoginUser, send inactive accounts to log
 * out and anonymous visitors to log in, then fill ViewBag with header data. Ownership follows one
 * rule, findOwnerId: a vendor employee acts on the packages of the user in its CreatedBy, anyone
 * else on its own Id. Each state-changing action saves the new status, stores an admin
 * notification, sets a TempData flag for the success banner, and pushes the unread-notification
 * count through NotificationHub. All queries share the one ApplicationDbContext field, which
 * Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Package;
using Microsoft.AspNet.SignalR;
using Rotativa;

namespace DRAMELIA.Controllers
{
    public class PackageInvoiceController : Controller
    {
        /// <summary>
        /// MVC creates a controller per request, so this context and every entity it tracks live
        /// for one request only.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        /// <summary>
        /// Lists the owner's invoices whose Status equals the bound status, along with banner flags
        /// and a first-time-user hint for the view.
        /// </summary>
        public ActionResult Index(VendorPackages.InvoiceStatus status)
        {
            // A null user means no one is signed in, or the Id no longer matches a row; both lead
            // to the login page.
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
                // UserId is the owner whose packages the view deals with: the vendor itself, or
                // for an employee the vendor that created it; customers get no UserId.
                if(user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if(user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }else
            {
                return RedirectToAction("Login","Account");
            }
            // Only these four statuses get a Title; for any other status, such as a freeze or
            // request state, the matching rows are still listed but ViewBag.Title stays unset.
            if (status == VendorPackages.InvoiceStatus.approved)
            {
                ViewBag.Title = "approved";
            }
            else if (status == VendorPackages.InvoiceStatus.pending)
            {
                ViewBag.Title = "pending";
            }
            else if (status == VendorPackages.InvoiceStatus.rejected)
            {
                ViewBag.Title = "rejected";
            }
            else if (status == VendorPackages.InvoiceStatus.expired)
            {
                ViewBag.Title = "expired";
            }
            // The POST actions below set these TempData keys before redirecting. Each one found
            // here becomes a ViewBag value the view can test, and is removed at once so the banner
            // shows only once.
            if (TempData["deactivatePackage"] != null)
            {
                ViewBag.DeactivatePackage = "success";
                TempData.Remove("deactivatePackage");
            }
            if (TempData["requestPackage"] != null)
            {
                ViewBag.requestPackage = "success";
                TempData.Remove("requestPackage");
            }
            if (TempData["freezePackage"] != null)
            {
                ViewBag.freezePackage = "success";
                TempData.Remove("freezePackage");
            }
            if (TempData["activatePackage"] != null)
            {
                ViewBag.activatePackage = "success";
                TempData.Remove("activatePackage");
            }
            if (TempData["expirePackage"] != null)
            {
                ViewBag.expirePackage = "success";
                TempData.Remove("expirePackage");
            }
            if (TempData["activateRequestError"] != null)
            {
                ViewBag.activateRequestError = "error";
                TempData.Remove("activateRequestError");
            }
            if (TempData["cancelactivatePackage"] != null)
            {
                ViewBag.cancelActivatePackage = "success";
                TempData.Remove("cancelactivatePackage");
            }
            if (TempData["cancelFreezePackage"] != null)
            {
                ViewBag.cancelFreezePackage = "success";
                TempData.Remove("cancelFreezePackage");
            }
            if (TempData["itemId"] != null)
            {
                // Copied as a string, so any value type stored under itemId reaches the view as
                // its ToString text.
                ViewBag.ItemId = TempData["itemId"].ToString();
                TempData.Remove("itemId");
            }
            // user can't be null here, since the null case already returned above.
            if (user.LoginType == userType.vendorEmployee)
            {
                // The status-filtered list and the unfiltered set both use CreatedBy, so an
                // employee sees exactly what its vendor sees.
                var packages = db.VendorPackages.Where(i => i.Status == status && i.UserId == user.CreatedBy);
                var ownerPackages = db.VendorPackages.Where(i => i.UserId == user.CreatedBy);
                // NewUser stays true only when the owner has no invoice of any status; the loop
                // flips it on the first row it reads. Example: an owner with two approved invoices
                // viewing pending gets an empty list but NewUser false.
                ViewBag.NewUser = true;
                foreach (var p in ownerPackages)
                {
                    ViewBag.NewUser = false;
                }
                // ToList runs the query here, so the view gets a loaded list and not a live query.
                return View(packages.ToList());
            }
            var ownPackages = db.VendorPackages.Where(i => i.Status == status && i.UserId == user.Id);
            var allOwnPackages = db.VendorPackages.Where(i => i.UserId == user.Id);
            ViewBag.NewUser = true;
            foreach (var p in allOwnPackages)
            {
                ViewBag.NewUser = false;
            }
            return View(ownPackages.ToList());
        }

        /// <summary>
        /// Creates a pending invoice for catalog package id. Whatever the form posted for IsPaid,
        /// UserId, PackageId, TotalBill and Status is overwritten below, so only the other bound
        /// fields come from the client.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Add(int id, int? price, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // For an employee the invoice is owned by its creating vendor, matching how
            // findOwnerId resolves ownership everywhere else.
            vendorPackages.IsPaid = false;
            if(login_user.LoginType == userType.vendorEmployee)
            {
                vendorPackages.UserId = login_user.CreatedBy;
            }
            else
            {
                vendorPackages.UserId = login_user.Id;
            }
            vendorPackages.PackageId = id;
            // The bill is copied from the catalog price at request time. Example: a posted
            // TotalBill of 0 on a package priced 5000 is stored as 5000, and later catalog price
            // changes don't touch this invoice.
            vendorPackages.TotalBill = db.Packages.Find(id).Price;
            vendorPackages.Status = VendorPackages.InvoiceStatus.pending;
            db.VendorPackages.Add(vendorPackages);
            // The invoice is committed on its own before the notification is built, so a failure
            // while notifying leaves the pending invoice in place.
            db.SaveChanges();

            // The notification records the acting user's own Id, even for an employee, while the
            // invoice above records the owner.
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.package_request,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=0",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            // The notification is saved before the link is built, so the Id read below carries the
            // value the database stored.
            db.SaveChanges();
            TempData["requestPackage"] = "success";

            // An admin following this link goes through ReadNotification with this notification's
            // Id and the page to open afterwards.
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Requested For New Package";
            // Counts every notification with no ReadAt in the table, of any Type and from any
            // user, and sends that total with the live message.
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            // Redirects to the Package controller's Index, not this controller's, and that page
            // reads the TempData flag set above.
            return RedirectToAction("Index","Package");
        }
        /// <summary>
        /// The bound vendorPackages is replaced by the database row at once, so no posted field
        /// values are used.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeactivatePackage(int id, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // Returns null both for an unknown id and for an invoice owned by someone else, and
            // each case ends in 404.
            vendorPackages = findOwnedPackage(id, login_user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            // Only the status moves to a request here; it is committed before the offers and ads
            // are touched.
            vendorPackages.Status = VendorPackages.InvoiceStatus.deactivate_request;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // Offers and ads tied to this invoice through InvoiceId are switched off at once,
            // without waiting for an admin to act on the request.
            var offers = db.Offers.Where(o => o.InvoiceId == id);
            foreach (var offer in offers)
            {
                offer.IsActive = false;
                db.Entry(offer).State = System.Data.Entity.EntityState.Modified;
            }
            var ads = db.Ads.Where(o => o.InvoiceId == id);
            foreach(var ad in ads)
            {
                ad.IsActive = false;
                db.Entry(ad).State = System.Data.Entity.EntityState.Modified;
            }
            // One save commits every offer and ad change together. The status save above is
            // already committed, so if this save fails the status change stays.
            db.SaveChanges();
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.deactivation_request,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=4",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            TempData["deactivatePackage"] = "success";

            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Requested For Package Deactivation";
            int count = db.Notifications.Where(p=>p.ReadAt==null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }
        /// <summary>
        /// Same flow as deactivation, but without touching offers or ads.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult FreezePackage(int id, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // Returns null for unknown or foreign ids, and those are answered with 404.
            vendorPackages = findOwnedPackage(id, login_user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            vendorPackages.Status = VendorPackages.InvoiceStatus.freeze_request;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.freeze_request,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=7",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            TempData["freezePackage"] = "success";
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Requested For Package Freeze";
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }
        /// <summary>
        /// Withdraws a freeze request by putting the invoice back to approved.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelFreezePackage(int id, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            vendorPackages = findOwnedPackage(id, login_user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            // The status is set to approved whatever it was before this call.
            vendorPackages.Status = VendorPackages.InvoiceStatus.approved;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.package_request_cancel,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=1",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            TempData["cancelFreezePackage"] = "success";
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Cancel Request For Package Freeze";
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }
        /// <summary>
        /// Only one activation request may be open per owner at a time.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActivatePackage(int id, int? invoiceId, VendorPackages vendorPackages)
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (!user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if(user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if(user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // The open-request check runs over all of the owner's invoices, before id is looked
            // up. Example: with invoice 7 in activation_request, a request for invoice 9 sets the
            // error flag and leaves 9 unchanged.
            string ownerId = findOwnerId(user);
            var ownerPackages = db.VendorPackages.Where(u=>u.UserId == ownerId);
            foreach(var package in ownerPackages)
            {
                // Returns on the first match, and no database change is made on that path.
                if(package.Status == VendorPackages.InvoiceStatus.activation_request)
                {
                    TempData["activateRequestError"] = "error";
                    return RedirectToAction("Index", "Package");
                }
            }
            // Reached only when the owner has no open activation request, so this becomes the only
            // one.
            vendorPackages = findOwnedPackage(id, user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            vendorPackages.Status = VendorPackages.InvoiceStatus.activation_request;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();

            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.activation_request,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=6",
                User = user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            TempData["activatePackage"] = "success";
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Requested For Package Activation";
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }
        /// <summary>
        /// Withdraws an activation request by returning the invoice to freeze.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelActivatePackage(int id, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            vendorPackages = findOwnedPackage(id, login_user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            // As with the freeze cancel, the new status is set directly, whatever the invoice's
            // current status.
            vendorPackages.Status = VendorPackages.InvoiceStatus.freeze;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.package_request_cancel,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=5",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            TempData["cancelactivatePackage"] = "success";
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Cancel Request For Package Activation";
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }
        /// <summary>
        /// Unlike the request actions, this sets expired at once; the admin is only informed,
        /// through a package_request_cancel notification.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExpirePackage(int id, VendorPackages vendorPackages)
        {
            var login_user = getLoginUser();
            if (login_user != null)
            {
                if (!login_user.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = login_user.DisplayName;
                ViewBag.ImageAddress = login_user.ImageUrl;
                if(login_user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = login_user.Id;
                }
                else if(login_user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if(login_user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = login_user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            vendorPackages = findOwnedPackage(id, login_user);
            if (vendorPackages == null)
            {
                return HttpNotFound();
            }
            vendorPackages.Status = VendorPackages.InvoiceStatus.expired;
            db.Entry(vendorPackages).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // The flag is set before the notification is saved, so the banner shows even if the
            // later saves throw.
            TempData["expirePackage"] = "success";
            Notifications notification = new Notifications
            {
                Notification = Notifications.NotificationType.package_request_cancel,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/VendorPackages?status=2",
                User = login_user.Id
            };
            db.Notifications.Add(notification);
            db.SaveChanges();
            string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            string message = "Vendor Cancel Request For Package";
            int count = db.Notifications.Where(p => p.ReadAt == null).Count();
            NotificationHub.SendNotification(message, url, count.ToString(), 3);
            return RedirectToAction("Index", "Package");
        }

        /// <summary>
        /// Gives the timestamps stored on notifications.
        /// </summary>
        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now;
            // Converts the server's local time into the system time zone whose id is "Pakistan
            // Standard Time". Example: a server on UTC at 10:00 yields 15:00. The conversion
            // throws TimeZoneNotFoundException if that id isn't installed on the machine.
            DateTime pakTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return pakTime;
        }

        /// <summary>
        /// Turns one of the owner's approved invoices into a PDF. This checks that a user is signed
        /// in, but not IsActive.
        /// </summary>
        public ActionResult ExportReport()
        {
            ApplicationUser login_user = getLoginUser();
            if (login_user != null)
            {
                string ownerId = findOwnerId(login_user);
                // With no ordering, when several approved invoices exist, which one comes first
                // depends on the database.
                var item = db.VendorPackages.Where(p => p.Status == VendorPackages.InvoiceStatus.approved && p.UserId == ownerId).FirstOrDefault();
                if (item == null)
                {
                    // With no approved invoice, the user goes to the expired list; the enum is
                    // cast to int so the route value binds back to Index's status parameter.
                    return RedirectToAction("Index", "PackageInvoice", new { status = (int)VendorPackages.InvoiceStatus.expired });
                }
                int id = item.Id;
                // Rotativa renders the Invoice action below with this Id, so that action's login
                // and ownership checks apply to the PDF content as well.
                var report = new ActionAsPdf("Invoice", new { Id = id });
                report.FileName = Server.MapPath("~/Content/Report.pdf");
                return report;
            }
            return RedirectToAction("Login", "Account");
        }
        /// <summary>
        /// Id is nullable; a null Id matches no row and so ends in 404.
        /// </summary>
        public ActionResult Invoice(int? Id)
        {
            ApplicationUser login_user = getLoginUser();
            if (login_user == null)
            {
                return RedirectToAction("Login", "Account");
            }
            string ownerId = findOwnerId(login_user);
            // One query checks existence, approved status and ownership; any failed condition
            // looks the same to the caller.
            var item = db.VendorPackages.Where(p => p.Id == Id && p.Status == VendorPackages.InvoiceStatus.approved && p.UserId == ownerId).FirstOrDefault();
            if (item == null)
            {
                return HttpNotFound();
            }
            // item is already tracked by the context, so Find returns that same entity without
            // another query.
            VendorPackages packages = db.VendorPackages.Find(item.Id);
            string assignBy = packages.AssignBy;
            // AssignBy holds a user Id, which is resolved to a user name for the invoice view.
            ApplicationUser applicationUser = db.Users.Find(assignBy);
            ViewBag.UserName = applicationUser.UserName;
            return View(packages);
        }
        // A vendor employee works on the packages of the vendor that created it.
        private string findOwnerId(ApplicationUser login_user)
        {
            return login_user.LoginType == userType.vendorEmployee ? login_user.CreatedBy : login_user.Id;
        }
        /// <summary>
        /// Used by every status-changing action, so no action can touch an invoice outside the
        /// owner resolved by findOwnerId.
        /// </summary>
        private VendorPackages findOwnedPackage(int id, ApplicationUser login_user)
        {
            string ownerId = findOwnerId(login_user);
            return db.VendorPackages.FirstOrDefault(p => p.Id == id && p.UserId == ownerId);
        }
        /// <summary>
        /// Callers treat a null result as signed out: GetUserId gives null for anonymous requests,
        /// and Find gives null when the Id has no matching user row.
        /// </summary>
        private ApplicationUser getLoginUser()
        {
            string userId = User.Identity.GetUserId();
            if (userId != null)
            {
                var login_user = db.Users.Find(userId);
                return login_user;
            }
            return null;
        }
        /// <summary>
        /// Frees the shared context when MVC disposes the controller at the end of the request.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
