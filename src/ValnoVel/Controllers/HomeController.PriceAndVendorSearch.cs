/*
 * Two POST actions turn form input into a redirect to the Shop GET action, passing the search as
 * route values: a numeric filter code plus its parameters. Each first looks up the logged-in user
 * and, when there is one, fills ViewBag with the display name, image and login type. The bound
 * method parameters are then overwritten with values read straight from Request.Form.
 */
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity.Owin;
using System.Drawing.Imaging;
using System.Data.Entity;
using System.Net.Mail;
using Microsoft.AspNet.Identity;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        [HttpPost]
        public ActionResult Shop(string minimum, string maximum)
        {
            
            // A null user skips the ViewBag block, so anonymous visitors are still redirected.
            ApplicationUser user = getLoginUser();
            if(user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                // A login type outside these three leaves LoginType and UserId unset, and vendor
                // employees take UserId from CreatedBy rather than their own Id.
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
            // Interpolation turns a missing form field into an empty string rather than null, so
            // minimumPrice and maximumPrice are always present in the redirect.
            minimum = $"{Request.Form["minimum"]}";
            maximum = $"{Request.Form["maximum"]}";
            // Filter 3 marks a price-range search for the Shop GET action.
            return RedirectToAction("Shop", new { filter = 3, minimumPrice = minimum, maximumPrice = maximum });
        }

        [HttpPost]
        public ActionResult VendorSearch(string vendorid)
        {
            // Login handling matches Shop above.
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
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
            // The vendor id comes from the form field named sub.Id, not from the vendorid
            // parameter, and a missing field yields an empty string.
            vendorid = $"{Request.Form["sub.Id"]}";
            // Filter 4 marks a vendor search, with the vendor id in vendorId.
            return RedirectToAction("Shop", new { filter = 4, vendorId = vendorid });
        }     
}
}
