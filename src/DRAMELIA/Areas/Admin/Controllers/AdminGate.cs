using System;
using System.Web.Mvc;
using System.Web.Routing;
using DRAMELIA.Models;

namespace DRAMELIA.Areas.Admin.Controllers
{
    // The gate of the admin actions that had none: no user goes to sign in, an inactive staff member is logged out,
    // and anyone but an admin or a staff member holding the right is sent home.
    static class AdminGate
    {
        // Where the user is sent, or null when they may go on.
        public static ActionResult Refusal(ApplicationUser user, Func<ApplicationUser, bool> right)
        {
            if (user == null)
                return Root("Login", "Account");
            if (user.LoginType == userType.staff && !user.IsActive)
                return Root("LogOut", "Account");
            if (user.LoginType != userType.admin && (user.LoginType != userType.staff || !right(user)))
                return Root("Index", "Home");
            return null;
        }

        static ActionResult Root(string action, string controller) =>
            new RedirectToRouteResult(new RouteValueDictionary { { "action", action }, { "controller", controller }, { "area", "" } });
    }
}
