/*
 * An MVC controller that shows the signed-in user's cart, works out order totals and removes cart
 * rows. Index and OrderSummary run the same login check: with no user they redirect to login, with
 * an inactive user to logout, and otherwise they fill ViewBag with display data chosen by login
 * type. Both then query the user's carts by user id. RemoveCart gives the removed quantity back to
 * the offer's stock. All actions share one database context, which is disposed with the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Controllers
{
    public class CartsController : Controller
    {
        /// <summary>
        /// One context per controller instance; Dispose releases it at the end of the request.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Carts
        public ActionResult Index()
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                // Inactive accounts are signed out before any cart data is loaded.
                if (user.IsActive == false)
                {
                    return RedirectToAction("LogOut", "Account");
                }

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
                    // For vendor employees, UserId holds the creating vendor's id (CreatedBy), not
                    // the employee's own id.
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }

            // Include loads OfferObject with each cart row, so the view can read offer fields
            // without further queries.
            IQueryable<Cart> results = db.Carts.Include(c=>c.OfferObject).Where(u => u.UserId == user.Id);
            return View(results.ToList());
        }
        public ActionResult OrderSummary()
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (user.IsActive == false)
                {
                    return RedirectToAction("LogOut", "Account");
                }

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
            else
            {
                return RedirectToAction("Login", "Account");
            }

            IQueryable<Cart> results = db.Carts.Include(c => c.OfferObject).Where(u => u.UserId == user.Id);


            // Example: cart rows (price 50, quantity 2) and (price 30, quantity 1) give TotalPrice
            // 130, TotalOffer 2 (one per row) and TotalProduct 3.
            int TotalPrice = 0;
            int TotalOffer = 0;
            int TotalProduct = 0;

            // Enumerating the query runs it against the database here.
            foreach (var item in results)
            {
                TotalPrice += item.Price * item.Quantity;
                TotalOffer++;
                TotalProduct += item.Quantity;
            }

            ViewBag.Price = TotalPrice;
            ViewBag.TotalOffer = TotalOffer;
            ViewBag.TotalProduct = TotalProduct;
            return PartialView("OrderSummary");
        }



        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveCart(int id, Offers offers)
        {
            Cart cart = db.Carts.Find(id);
            // A cart that belongs to another user is left unchanged, and the request redirects to
            // Index.
            if (cart.UserId != User.Identity.GetUserId())
            {
                return RedirectToAction("Index");
            }
            // The posted offers argument is replaced with the tracked offer loaded from the
            // database.
            offers = db.Offers.Find(cart.OfferId);
            // The quantity goes back into ItemLeft, and one SaveChanges call writes this together
            // with the cart removal.
            offers.ItemLeft = offers.ItemLeft + cart.Quantity;

            db.Carts.Remove(cart);
            db.SaveChanges();
            return RedirectToAction("Index");
        }
        private ApplicationUser getLoginUser()
        {
            // GetUserId is null for anonymous requests; returning null makes the callers redirect
            // to login.
            if (User.Identity.GetUserId() != null)
            {
                var loginuserid = User.Identity.GetUserId();
                ApplicationUser user = db.Users.Find(loginuserid);
                return user;
            }
            return null;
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
