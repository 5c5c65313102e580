/*
 * Deactivates a vendor from the admin area. After a permission check, it marks the user and their
 * offers and ads inactive and sets their vendor packages to expired. It then deletes every chat
 * the user takes part in, with those chats' messages, and redirects to the active vendor list.
 * Each stage is saved on its own, so messages are deleted before their chats.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.Mvc;
using Rotativa;
namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {

        // POST: Admin/Admin/ExpireVender/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExpireVender(string id)
        {
            // When the gate returns a result for the logged-in user's VendorManagement right, that
            // result is returned and nothing below runs.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.VendorManagement);
            if (refusal != null)
            {
                return refusal;
            }
            var user = db.Users.Find(id);
            user.IsActive = false;
            user.UpdatedAt = DateTime.Now;

            // Setting the state to Modified makes SaveChanges write every column of the user row,
            // not just the ones changed above.
            db.Entry(user).State = System.Data.Entity.EntityState.Modified;
            this.db.SaveChanges();


            var myoffers = db.Offers.Where(o => o.UserId == user.Id);
            foreach (var offer in myoffers)
            {
                offer.IsActive = false;
                db.Entry(offer).State = System.Data.Entity.EntityState.Modified;
            }
            this.db.SaveChanges();

            var myads = db.Ads.Where(o => o.UserId == user.Id);
            foreach (var ad in myads)
            {
                ad.IsActive = false;
                db.Entry(ad).State = System.Data.Entity.EntityState.Modified;
            }
            this.db.SaveChanges();
            var packages = db.VendorPackages.Where(o => o.UserId == user.Id);
            foreach(var package in packages)
            {
                package.Status = VendorPackages.InvoiceStatus.expired;
                db.Entry(package).State = System.Data.Entity.EntityState.Modified;
            }

            this.db.SaveChanges();




            // Messages are removed and saved first. The chats are then fetched again by a second
            // query and removed.
            var chats = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);

            foreach (var chat in chats)
            {
                var messages = db.Messages.Where(m => m.ChatId == chat.Id);
                foreach (var message in messages)
                {
                    db.Messages.Remove(message);
                }
            }
            this.db.SaveChanges();

            var chatsToRemove = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);

            foreach (var chat in chatsToRemove)
            {
                db.Chats.Remove(chat);
            }

            this.db.SaveChanges();
            // TempData keeps the "success" flag across the redirect to ViewVender, which is asked
            // to show active vendors.
            TempData["expiremessage"] = "success";
            return RedirectToAction("ViewVender", new { active = true });
        }
    }
}
