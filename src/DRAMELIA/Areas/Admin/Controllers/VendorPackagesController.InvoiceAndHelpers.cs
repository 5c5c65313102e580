/*
 * Serves an admin invoice page for a vendor package and a PDF download of that page, plus helpers
 * that read one field of a user found by id. Both actions first pass the signed-in user to
 * AdminGate.Refusal and return its result when it is not null. The PDF comes from rendering the
 * Invoice action with the same id.
 */
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using Microsoft.AspNet.Identity;
using IdentityRole = Microsoft.AspNet.Identity.EntityFramework.IdentityRole;
using Microsoft.AspNet.Identity.EntityFramework;
using Rotativa;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class VendorPackagesController : Controller
    {
        /// <summary>
        /// One context serves every lookup here and is released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();
        private string getAddress(string id)
        {
            var user = db.Users.Find(id);
            if (user.Address == null)
                return null;
            return user.Address;
        }
        private string getUserName(string id)
        {
            var user = db.Users.Find(id);
            return user.UserName;
        }
        private string getPhone(string id)
        {
            var user = db.Users.Find(id);
            if (user.PhoneNumber == null)
                return null;
            return (user.PhoneNumber).ToString();
        }
        public ActionResult Invoice(int? id)
        {
            // The predicate accepts every user, so only the checks AdminGate makes itself apply.
            var refusal = AdminGate.Refusal(getLoginUser(), u => true);
            if (refusal != null)
            {
                return refusal;
            }

            VendorPackages vendorPackages = db.VendorPackages.Find(id);
            string assignBy = vendorPackages.AssignBy;
            // AssignBy holds the id of the user who assigned the package; that user's name reaches
            // the view through ViewBag.
            var user = db.Users.Find(assignBy);
            ViewBag.UserName = user.UserName;
            return View(vendorPackages);

        }
        public ActionResult DownloadPdf(int? id)
        {
            var refusal = AdminGate.Refusal(getLoginUser(), u => true);
            if (refusal != null)
            {
                return refusal;
            }

            // Reuses the Invoice action and its view for the PDF rather than building the document
            // here.
            return new ActionAsPdf("Invoice", new { id = id })
            {
                FileName = Server.MapPath("~/Content/Report.pdf")
            };
        }
        private ApplicationUser getLoginUser()
        {
            var userId = User.Identity.GetUserId();

            // GetUserId yields null when nobody is signed in, and then no user is loaded.
            if (userId != null)
            {
                ApplicationUser user = db.Users.Find(userId);
                return user;
            }
            else
            {
                return null;
            }
        }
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
