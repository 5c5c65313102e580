/*
 * Reactivates a vendor's user account for an admin whose permission check passes, saves the
 * change, then redirects with a success flag.
 */
#region Namespaces
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DRAMELIA.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
#endregion

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReactivateVender(string id)
        {
            // A non-null result is returned as the response instead, and the account is left
            // unchanged.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.VendorManagement);
            if (refusal != null)
            {
                return refusal;
            }
            var user = db.Users.Find(id);
            user.IsActive = true;
            user.UpdatedAt = DateTime.Now;
            // Marking the entry Modified makes SaveChanges write the whole user row.
            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();
            db.SaveChanges();
            // TempData survives the redirect, so the next request can show this flag.
            TempData["reactivatemessage"] = "success";
            return RedirectToAction(nameof(ViewVender), new { active = false });
        }
    }
}
