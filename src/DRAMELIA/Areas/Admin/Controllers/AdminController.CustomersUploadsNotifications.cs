/*
 * Admin actions that block or reactivate customers, save uploaded user images, and list or mark
 * notifications. Blocking and reactivating each pass the admin gate, flip the user's IsActive
 * flag, set a TempData flag and redirect to the inactive customer list. Blocking also removes
 * every chat the user is in, together with its messages. The upload helper stamps saved file names
 * with the time and calls the file-removal helper when it replaces an image.
 */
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
    
    public partial class AdminController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult BlockCustomer(string id)
        {
            // A non-null result from the gate ends the action and is returned unchanged; the
            // lambda selects the CustomerManagement flag the gate is given.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.CustomerManagement);
            if (refusal != null)
            {
                return refusal;
            }
            ApplicationUser user = db.Users.Find(id);
            // Blocking only changes flags: the user row stays, and just IsActive and UpdatedAt are
            // written.
            user.IsActive = false;
            user.UpdatedAt = DateTime.Now;
            db.Entry(user).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // Chats where the user is on either side are found. Their messages are removed and
            // saved before the chats themselves are removed.
            var chats = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);
            foreach (Chat chat in chats)
            {
                var messages = db.Messages.Where(m => m.ChatId == chat.Id);
                foreach (Messages message in messages)
                {
                    db.Messages.Remove(message);
                }
            }
            db.SaveChanges();
            // The query is run again after the message save, and each chat it returns is removed.
            var chatsToRemove = db.Chats.Where(p => p.User1 == user.Id || p.User2 == user.Id);
            foreach (Chat chat in chatsToRemove)
            {
                db.Chats.Remove(chat);
            }
            db.SaveChanges();
            TempData["blockcustomer"] = "success";
            return RedirectToAction("ViewCustomer", new { active = false });
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReactivateCustomer(string id)
        {
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.CustomerManagement);
            if (refusal != null)
            {
                return refusal;
            }
            ApplicationUser user = db.Users.Find(id);
            user.IsActive = true;
            user.UpdatedAt = DateTime.Now;
            db.Entry(user).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            TempData["reactivatecustomer"] = "success";
            return RedirectToAction("ViewCustomer", new { active = false });
        }
        private string UploadUserImage(HttpPostedFileBase file, bool isFirst, int id)
        {
            string fileName, extension;
            string url;
            if (isFirst)
            {
                fileName = Path.GetFileNameWithoutExtension(file.FileName);
                extension = Path.GetExtension(file.FileName);
                // The yymmssfff format gives a two-digit year, then minutes, seconds and
                // milliseconds. For example, "cat.png" saved in 2024 at minute 5, second 9 and 123
                // ms becomes "cat240509123.png".
                fileName = fileName + DateTime.Now.ToString("yymmssfff") + extension;
                // The returned url is site-relative, while the file is written to the physical
                // folder mapped from it.
                url = "/img/User/" + fileName;
                fileName = Path.Combine(Server.MapPath("/img/User/"), fileName);
                file.SaveAs(fileName);
                return url;
            }
            else
            {
                // This branch looks up a Blog by id and deletes its current Thumbnail before
                // saving the new file the same way.
                Blog blog = db.Blogs.Find(id);

                 RemoveFileFromServer(blog.Thumbnail);

                fileName = Path.GetFileNameWithoutExtension(file.FileName);
                extension = Path.GetExtension(file.FileName);
                fileName = fileName + DateTime.Now.ToString("yymmssfff") + extension;
                url = "/img/User/" + fileName;
                fileName = Path.Combine(Server.MapPath("/img/User/"), fileName);
                file.SaveAs(fileName);
                return url;
            }
        }
        private bool RemoveFileFromServer(string path)
        {
            // Returns true only when the path is non-null, the mapped file exists and Delete
            // succeeds; an exception from Delete is swallowed and yields false.
            if(path != null)
            {
                var filePath = Request.MapPath(path);
                if (!System.IO.File.Exists(filePath))
                    return false;
                else
                {
                    try
                    {
                        System.IO.File.Delete(filePath);
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            return false;
        }
        public ActionResult PartialNotification()
        {
            // Only unread notifications, newest first.
            var notifications = db.Notifications.Where(n => n.ReadAt == null).OrderByDescending(v=> v.CreatedAt).ToList();
            return PartialView(notifications);
        }
        public ActionResult ReadNotification(int? id, string url)
        {
            Notifications notification = db.Notifications.Find(id);
            notification.ReadAt = DateTime.Now;
            db.Entry(notification).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // Only local urls are followed; any other url falls back to the inactive customer
            // list.
            if (Url.IsLocalUrl(url))
            {
                return Redirect(url);
            }
            return RedirectToAction("ViewCustomer", new { active = false });
        }
    }
}
