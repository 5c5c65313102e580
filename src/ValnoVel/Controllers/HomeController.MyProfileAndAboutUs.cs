/*
 * Two actions of the partial HomeController fill the ViewBag with the signed-in user's display
 * name, image and role string for the page layout. MyProfile requires a login, sends inactive
 * users to LogOut and hands the view the user row reloaded from the database, while AboutUs
 * renders for anyone and adds login details only when a user is found.
 */
using Microsoft.AspNet.Identity;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using System.Dynamic;
using Microsoft.AspNet.SignalR;
using System.Data.Entity;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        // GET: MyProfile
        public ActionResult MyProfile()
        {
            // A null user skips everything below and falls through to the Login redirect.
            var user = getLoginUser();
            if (user != null)
            {
                // This check runs before any ViewBag value is set, so an inactive account never
                // sees profile data.
                if (!user.IsActive)
                    return RedirectToAction("LogOut", "Account");
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                }
                ViewBag.UserId = user.Id;
                // Entity Framework's Find returns null when no row has this Id, and the view would
                // then get a null model.
                var userDetails = db.Users.Find(user.Id);
                return View(userDetails);
            }
            return RedirectToAction("Login", "Account");
        }

        public ActionResult AboutUs()
        {
            var user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                // Unlike MyProfile, UserId is the vendor's own Id here, the creating account's Id
                // for a vendor employee, and unset for customers.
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

            // No model is passed, so this page also renders without a login.
            return View();
        }
    }
}
