/*
 * Two actions for signed-in users share one login check that fills ViewBag for the page layout.
 * AddRating stores a customer's 1–5 rating and review on one of their own offer records, then adds
 * a separate vendor rating entry for the offer's owner. CustomerRequest lists the offer records
 * placed on the current user's offers that have a given status. It also turns one-time approve or
 * reject flags from TempData into ViewBag markers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity.EntityFramework;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using System.Data;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.Mvc.Html;
using DRAMELIA.Models.Offer;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        [HttpPost]
        public ActionResult AddRating(int id, string rating, string review)
        {
            // Inactive users are sent to log out and anonymous users to log in, so everything
            // after this block can assume a non-null, active user.
            var user = getLoginUser();
            if(user!=null) 
            {
                if(!user.IsActive)
                { 
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor) {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;

                }else if (user.LoginType == userType.customer) {
                    ViewBag.LoginType = "Customer";

                }else if (user.LoginType == userType.vendorEmployee) {
                    ViewBag.LoginType = "vendorEmployee";
                    // Employees get the id of the account that created them, so views act on the
                    // vendor's data.
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
            // The bound parameters are replaced with the raw form values, so only the posted form
            // fields count.
            rating = String.Format("{0}", Request.Form["rating"]);
            review = String.Format("{0}", Request.Form["review"]);
            // A missing or non-numeric rating makes int.Parse throw before the range check runs.
            var ratingInt = int.Parse(rating);
            if (ratingInt < 1 || ratingInt > 5)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            // The record must match both the id and the current user, so customers can rate only
            // their own records; anything else returns 404.
            OfferMeta offerMeta = db.OfferMetas.FirstOrDefault(o => o.Id == id && o.UserId == user.Id);
            if (offerMeta == null)
            {
                return HttpNotFound();
            }
            offerMeta.Rating = ratingInt;
            offerMeta.Review = review;
            db.Entry(offerMeta).State = System.Data.Entity.EntityState.Modified;
            // The record is saved before the vendor rating is added, so a failure in the second
            // save leaves the review already stored.
            db.SaveChanges();
            VendorRating vendorRating = new VendorRating
            {
                Review = review,
                Rating = ratingInt,
                UserId = offerMeta.UserId,
                VendorId = offerMeta.OfferObject.UserId,
                CreatedAt = DateTime.Now

            };
            db.VendorRatings.Add(vendorRating);
            db.SaveChanges();
            return RedirectToAction("OrderStatus", "Home", new { status = OfferMeta.Status.approved });
        }

        public ActionResult CustomerRequest(OfferMeta.Status status)
        {
            var user = getLoginUser();
            if(user!=null) 
            {
                if(!user.IsActive)
                { 
                    return RedirectToAction("LogOut", "Account");
                }
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;
                if (user.LoginType == userType.vendor) {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;

                }else if (user.LoginType == userType.customer) {
                    ViewBag.LoginType = "Customer";

                }else if (user.LoginType == userType.vendorEmployee) {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }   
            ViewBag.Status = status;
            // Only records whose IsActive equals the requested status and whose offer belongs to
            // this user are listed.
            var data = db.OfferMetas.Where(s => s.IsActive == status && s.OfferObject.UserId == user.Id);
            // Each flag is removed once it has been read, so its success message appears only on
            // this page load.
            if(TempData["approveCustomerRequest"] != null)
            {
                ViewBag.approveCustomerRequest = "success"; 
                TempData.Remove("approveCustomerRequest");
            }
            if(TempData["rejectCustomerRequest"] != null)
            {
                ViewBag.rejectCustomerRequest = "success"; 
                TempData.Remove("rejectCustomerRequest");
            }
            return View(data.ToList());
        }
    }
}
