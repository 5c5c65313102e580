/*
 * Gives the admin controller its identity plumbing. It fetches the user and sign-in managers from
 * the request's OWIN context, loads the signed-in user's record through the `db` context, and
 * copies identity errors into ModelState. It also disposes `db` when the controller is disposed.
 */
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.SqlClient;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        public ApplicationUserManager UserManager
        {
            // Resolved from the OWIN context on each access rather than cached.
            get { return HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>(); }
        }

        public ApplicationSignInManager SignInManager
        {
            get { return HttpContext.GetOwinContext().Get<ApplicationSignInManager>(); }
        }

        ApplicationUser getLoginUser()
        {
            string userId = User.Identity.GetUserId();
            // GetUserId yields null for anonymous requests; Find can still return null if no row
            // matches.
            if (userId != null)
            {
                ApplicationUser user = db.Users.Find(userId);
                return user;
            }
            return null;
        }

        void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                // An empty key makes each error model-level rather than tied to a field.
                ModelState.AddModelError("", error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // `db` is released only on managed disposal, before the base cleanup runs.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
