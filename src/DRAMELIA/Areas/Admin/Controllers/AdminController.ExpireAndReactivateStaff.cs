/*
 * Two POST actions let an admin with staff-management permission switch a staff user's account off
 * or back on, then redirect to ViewStaff with a TempData success flag. Expiring also deletes every
 * chat where the user is User1 or User2, after first deleting those chats' messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DRAMELIA;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExpireStaff(string id)
        {
            // A non-null result from the gate is returned at once, so nothing is changed for a
            // caller without StaffManagement.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.StaffManagement);
            if (refusal != null)
            {
                return refusal;
            }

            var user = db.Users.Find(id);
            user.IsActive = false;
            db.Entry(user).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // Messages are removed and saved before their chats are queried again and removed.
            var chats = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);

            foreach (var chat in chats)
            {

                var messages = db.Messages.Where(m => m.ChatId == chat.Id);


                foreach (var message in messages)

                {
                    db.Messages.Remove(message);

                }
            }

            db.SaveChanges();
            var chatsToRemove = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);


            foreach (var chat in chatsToRemove)
            {

                db.Chats.Remove(chat);
            }
            db.SaveChanges();


            TempData["expirestaff"] = "success";
            return RedirectToAction("ViewStaff", new { active = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReactivateStaff(string id)
        {
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.StaffManagement);
            if (refusal != null)
            {
                return refusal;
            }
            var user = db.Users.Find(id);
            {
                user.IsActive = true;
                // Only reactivation stamps UpdatedAt; expiring leaves it unchanged.
                user.UpdatedAt=DateTime.Now;
                db.Entry(user).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            
            TempData["reactivatestaff"] = "success";

            // The route value makes ViewStaff receive active=true, matching the state just saved.
            return RedirectToAction("ViewStaff", new { active = true });
        }


    }






}
