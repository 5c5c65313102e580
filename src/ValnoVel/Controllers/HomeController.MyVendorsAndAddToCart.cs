/*
 * Two actions share the controller's db context and getLoginUser. MyVendors fills ViewBag with the
 * signed-in user's display details and returns a partial view listing active vendors. AddToCart
 * requires a signed-in, active user. It reads the offer id and quantity from the posted form and
 * checks the quantity against the offer's remaining stock. It then adds a cart row and lowers the
 * stock, and saves both changes in a single SaveChanges call.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.Cookies;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using Rotativa;
using System.Xml.Serialization;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Anonymous callers also get the vendor list. Only the ViewBag login fields are skipped
        /// for them.
        /// </summary>
        public ActionResult MyVendors(string id)
        {
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = loginUser.DisplayName;
                ViewBag.ImageAddress = loginUser.ImageUrl;
                // ViewBag.UserId is set only for vendors (their own id) and vendor employees (the
                // CreatedBy id). It stays unset for customers.
                if (loginUser.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = loginUser.Id;
                }
                else if (loginUser.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (loginUser.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = loginUser.CreatedBy;
                }

                
            }
            



            
            // Sorted by Level from highest to lowest. The id argument only reaches the view as
            // VendorId and does not filter the query.
            var vendors = db.Users.Where(v => v.LoginType == userType.vendor && v.IsActive == true).OrderByDescending(v => v.Level).ToList();
            ViewBag.VendorId= id;


            return PartialView("_VendorFilterPartial", vendors);
        }



        [HttpPost]
        public ActionResult AddToCart(string id, string quantity, Cart cart, Offers offers)
        {
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                // An inactive account is sent to LogOut before anything is added to the cart.
                if (!loginUser.IsActive)
                {
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = loginUser.DisplayName;
                ViewBag.ImageAddress = loginUser.ImageUrl;
                if (loginUser.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = loginUser.Id;
                }
                else if (loginUser.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (loginUser.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = loginUser.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // The id and quantity parameters are replaced by the posted offer_id and
            // offer_quantity fields.
            id = string.Format("{0}", Request.Form["offer_id"]);
            quantity = string.Format("{0}", Request.Form["offer_quantity"]);
            int offerId = Convert.ToInt32(id);
            int Quantity = Convert.ToInt32(quantity);
            cart = new Cart();
            cart.UserId = loginUser.Id;
            cart.OfferId = offerId;
            cart.CreatedAt = GetCurrentTime();
            cart.Quantity = Quantity;

            offers = db.Offers.Find(offerId);
            // Quantity must be between 1 and ItemLeft. With ItemLeft 5, a quantity of 5 passes and
            // leaves 0, while 6 returns 400.
            if (offers == null || Quantity <= 0 || Quantity > offers.ItemLeft)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The cart stores the unit price current at the time of adding.
            cart.Price = offers.UnitPrice;


            offers = db.Offers.Find(offerId);
            // The stock reduction and the new cart row are saved together by the SaveChanges call
            // below.
            offers.ItemLeft = offers.ItemLeft - cart.Quantity;
            db.Carts.Add(cart);

            db.SaveChanges();

            return RedirectToAction("Index", "Carts");
        }
    }
}
