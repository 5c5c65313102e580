/*
 * Shows one offer request and lets its requester cancel it. Both actions load the signed-in user
 * through getLoginUser, send anonymous visitors to Login and inactive accounts to LogOut, and fill
 * the ViewBag fields the layout reads. Cancelling marks the request rejected, returns its quantity
 * to the offer's ItemLeft, stores an admin notification and pushes it live through
 * NotificationHub.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;
using System.Web.Security;
using System.Data.Entity.Validation;
using System.Data.Entity.Migrations;
using System.ServiceModel;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System.Net.Http;
using System.Data;

using DRAMELIA;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Offer;
using System.Xml.Serialization;
using System.Data.Entity;

using Microsoft.AspNet.Identity.EntityFramework;
using System.Net.Http.Headers;
using Rotativa;
using System.Web.Script.Serialization;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        public ActionResult RequestDetail(int? id)
        {
            var userLogin = getLoginUser();
            if (userLogin != null)
            {
                if (!userLogin.IsActive)
                {
                    // An inactive account is signed out instead of being shown the page.
                    return RedirectToAction("LogOut", "Account");
                }else
                {
                    ViewBag.IsLogin = "LoggedIN";
                    ViewBag.DisplayName = userLogin.DisplayName;
                    ViewBag.ImageAddress = userLogin.ImageUrl;
                    // Vendors expose their own Id as UserId, while vendor employees expose
                    // CreatedBy, the account that created them. Customers get no UserId.
                    if (userLogin.LoginType == userType.vendor)
                    {
                        ViewBag.LoginType = "Vendor";
                        ViewBag.UserId = userLogin.Id;
                    }
                    else if (userLogin.LoginType == userType.customer)
                    {
                        ViewBag.LoginType = "Customer";
                    }
                    else if (userLogin.LoginType == userType.vendorEmployee)
                    {
                        ViewBag.LoginType = "vendorEmployee";
                        ViewBag.UserId = userLogin.CreatedBy;
                    }
                }
            }
            else
            {
                return RedirectToAction("Login","Account");
            }
            // Both the requester (UserId) and the owner of the targeted offer (OfferObject.UserId)
            // may view it. Another user's request gives the same 404 as a missing one.
            var order = db.OfferMetas.FirstOrDefault(o => o.Id == id && (o.UserId == userLogin.Id || o.OfferObject.UserId == userLogin.Id));
            if (order == null)
            {
                return HttpNotFound();
            }
            ViewBag.Id = id;
            return View(order);
        }
        /// <summary>
        /// Cancels one of the signed-in user's requests. It is POST-only and needs the anti-forgery
        /// token from the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelRequest(int id)
        {
            var userLogin = getLoginUser();
            if (userLogin != null)
            {
                if (!userLogin.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                else
                {
                    ViewBag.IsLogin = "LoggedIN";
                    ViewBag.DisplayName = userLogin.DisplayName;
                    ViewBag.ImageAddress = userLogin.ImageUrl;
                    if (userLogin.LoginType == userType.vendor)
                    {
                        ViewBag.LoginType = "Vendor";
                        ViewBag.UserId = userLogin.Id;
                    }
                    else if (userLogin.LoginType == userType.customer)
                    {
                        ViewBag.LoginType = "Customer";
                    }
                    else if (userLogin.LoginType == userType.vendorEmployee)
                    {
                        ViewBag.LoginType = "vendorEmployee";
                        ViewBag.UserId = userLogin.CreatedBy;
                    }
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // A rejected request has given its quantity back already.
            var order = db.OfferMetas.FirstOrDefault(o => o.Id == id && o.UserId == userLogin.Id && o.IsActive != OfferMeta.Status.rejected);
            if (order == null)
            {
                return HttpNotFound();
            }
            order.IsActive = OfferMeta.Status.rejected;
            db.Entry(order).State = EntityState.Modified;
            db.SaveChanges();
            var offer = db.Offers.Find(order.OfferId);
            // Puts the cancelled quantity back on the offer. For example, ItemLeft 5 plus Quantity
            // 3 gives 8.
            offer.ItemLeft = offer.ItemLeft + order.Quantity;
            db.Entry(offer).State = EntityState.Modified;
            db.SaveChanges();
            // The admin link opens the admin request list with status=3.
            Notifications notification = new Notifications()
            {
                Notification = Notifications.NotificationType.offer_request_cancel,
                Type = Notifications.Notifiable.admin,
                CreatedAt = GetCurrentTime(),
                Url = "/Admin/OfferMetas?status=3",
                User = userLogin.Id
            };
            db.Notifications.Add(notification);
            // Saving first lets the database assign notification.Id, which the read link below
            // needs.
            db.SaveChanges();
            var url = "/Admin/Admin/ReadNotification?id=" + notification.Id + "&url=" + notification.Url;
            var message = "Customer Cancel his offer request";
            // Counts every unread notification in the table, not just this user's, and sends it as
            // a string.
            var count = db.Notifications.Where(p => p.ReadAt == null).Count().ToString();
            NotificationHub.SendNotification(message, url, count, 8);
            // Sends the user to their order list filtered to rejected requests, where the
            // cancelled one now appears.
            return RedirectToAction("OrderStatus", "Home", new { status = OfferMeta.Status.rejected });
        }
    }
}
