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
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.VendorManagement);
            if (refusal != null)
            {
                return refusal;
            }
            var user = db.Users.Find(id);
            user.IsActive = false;
            user.UpdatedAt = DateTime.Now;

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
            var invoice = db.VendorPackages.Where(o => o.UserId == user.Id);
            foreach(var package in invoice)
            {
                package.Status = VendorPackages.InvoiceStatus.expired;
                db.Entry(package).State = System.Data.Entity.EntityState.Modified;
            }

            this.db.SaveChanges();




            var ch = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);

            foreach (var i in ch)
            {
                var msgs = db.Messages.Where(m => m.ChatId == i.Id);
                foreach (var ads in msgs)
                {
                    db.Messages.Remove(ads);
                }
            }
            this.db.SaveChanges();

            var cha = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);

            foreach (var app in cha)
            {
                db.Chats.Remove(app);
            }

            this.db.SaveChanges();
            TempData["expiremessage"] = "success";
            return RedirectToAction("ViewVender", new { active = true });
        }
    }
}
