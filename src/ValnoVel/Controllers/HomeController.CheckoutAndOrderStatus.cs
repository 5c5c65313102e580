/*
 * Turns a logged-in user's cart into offer requests and lists those requests by status. Checkout
 * copies each cart row into an OfferMeta, deletes the cart row, records an admin notification and
 * pushes a live notice, then redirects to OrderStatus with the pending status. OrderStatus shows
 * the user's OfferMetas whose IsActive value equals the requested status. Both actions first run
 * the same login check and fill ViewBag with the user's name, image and role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using DRAMELIA;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Transactions;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Admin;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Checkout(Cart carts)
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                // Inactive accounts are logged out before any ViewBag or data work happens.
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
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    // Vendor employees get their CreatedBy value as UserId rather than their own
                    // Id.
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }

            // Only this user's cart rows are loaded, with their offers included; an empty cart
            // skips the loop and redirects with nothing added.
            List<Cart> cart = db.Carts.Include(c => c.OfferObject).Where(u => u.UserId == user.Id).ToList();

            foreach (var item in cart)
            {
                OfferMeta offerMeta = new OfferMeta
                {
                    OfferId = item.OfferId,
                    UserId = item.UserId,
                    Quantity = item.Quantity,
                    CreatedAt = GetCurrentTime()
                };
                db.OfferMetas.Add(offerMeta);

                carts = db.Carts.Find(item.Id);
                string id = item.UserId;
                db.Carts.Remove(carts);
                Notifications notification = new Notifications
                {
                    Notification = Notifications.NotificationType.offer_request,
                    Type = Notifications.Notifiable.admin,
                    CreatedAt = GetCurrentTime(),
                    Url = "/Admin/OfferMetas?status=2",
                    User = id
                };
                db.Notifications.Add(notification);
                // Saving inside the loop commits this item's OfferMeta, cart removal and
                // notification, and gives the notification its Id before the URL below uses it.
                db.SaveChanges();
                string url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
                string message = "Customer Requested For Offer";
                // The unread count covers every notification whose ReadAt is null, not only those
                // tied to this user.
                var unread = db.Notifications.Where(p => p.ReadAt == null);
                int type = 8;
                // The message, URL, unread count and type code 8 are passed to the hub so admins
                // see the request without reloading.
                NotificationHub.SendNotification(message, url, unread.Count().ToString(), type);

            }
            // Each change was already saved in the loop, so this call has nothing left to commit.
            db.SaveChanges();
            return RedirectToAction("OrderStatus", "Home", new {  status = OfferMeta.Status.pending });

        }

        public ActionResult OrderStatus(OfferMeta.Status status)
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

            // The status is kept in ViewBag so the view knows which list it is showing.
            ViewBag.Status = status;
            if (TempData["itemId"] != null)
            {
                ViewBag.ItemId = TempData["itemId"].ToString();
                // Removing the TempData entry after copying it means the id reaches the view only
                // once, not on later requests.
                TempData.Remove("itemId");
            }
            if (TempData["cancelItemId"] != null)
            {
                ViewBag.cancelItemId = TempData["cancelItemId"].ToString();
                TempData.Remove("cancelItemId");
            }

            // The status enum is compared with the IsActive field, and only offers owned by the
            // current user are returned.
            var order_data = db.OfferMetas.Include(o => o.OfferObject).Where(s => (s.IsActive == status && s.UserId == user.Id));

            return View(order_data.ToList());
        }
    }
}
