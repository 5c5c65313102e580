/*
 * Handles the signed-in user's approval or rejection of customer requests made against their
 * offers, and serves two popup partial views. Both request actions resolve the user and fill the
 * ViewBag login fields. They then load the request only if its offer belongs to that user, change
 * its status and paid flag, save, and redirect to CustomerRequest with the new status and a
 * TempData success flag. Rejecting also returns the request's quantity to the offer's remaining
 * stock. The rating partial averages the offer owner's ratings to one decimal place.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System.Data.Entity.Validation;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Admin;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {
        #region Approve customer Request
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApproveCustomerRequest(int? id)
        {
            // A null user is sent to Login and an inactive user to LogOut, both before any request
            // data is read or changed.
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (!user.IsActive)
                    return RedirectToAction("LogOut", "Account");
                else
                {
                    ViewBag.IsLogin = "LoggedIN";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.ImageAddress = user.ImageUrl;
                    // Vendors get their own Id as UserId and vendor employees get CreatedBy, while
                    // customers get no UserId.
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
            }
            else
                return RedirectToAction("Login", "Account");

            // A fresh GUID string becomes the request's token on each approval, replacing any
            // earlier token.
            string code = Guid.NewGuid().ToString();
            // The filter compares the offer owner with user.Id, so a null id or a request on
            // another user's offer matches nothing and yields 404.
            var offerMeta = db.OfferMetas.FirstOrDefault(o => o.Id == id && o.OfferObject.UserId == user.Id);
            if (offerMeta == null)
                return HttpNotFound();
            offerMeta.UpdatedAt = GetCurrentTime();
            offerMeta.IsActive = OfferMeta.Status.approved;
            offerMeta.Paid = true;
            offerMeta.Token = code;
            // Setting the state to Modified makes Entity Framework write every property of the
            // entity on save.
            db.Entry(offerMeta).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            TempData["approveCustomerRequest"] = "success";
            // The new status is passed as the route value for the CustomerRequest action.
            return RedirectToAction("CustomerRequest", new { status = OfferMeta.Status.approved });
        }
        #endregion

        #region Reject customer Request
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RejectCustomerRequest(int? id)
        {
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (!user.IsActive)
                    return RedirectToAction("LogOut", "Account");
                else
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
            }
            else
                return RedirectToAction("Login", "Account");

            // A rejected request has given its quantity back already.
            var offerMeta = db.OfferMetas.FirstOrDefault(o => o.Id == id && o.OfferObject.UserId == user.Id && o.IsActive != OfferMeta.Status.rejected);
            // Requests that are already rejected are excluded by the query, so a repeated reject
            // returns 404 instead of adding the quantity back a second time.
            if (offerMeta == null)
                return HttpNotFound();
            offerMeta.UpdatedAt = GetCurrentTime();
            offerMeta.IsActive = OfferMeta.Status.rejected;
            offerMeta.Paid = false;
            db.Entry(offerMeta).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // The status change and the stock change are saved in separate SaveChanges calls.
            // Stock is restored by adding the request's quantity, so ItemLeft 3 with Quantity 2
            // becomes 5.
            var offer = db.Offers.Find(offerMeta.OfferId);
            offer.ItemLeft = offer.ItemLeft + offerMeta.Quantity;
            db.Entry(offer).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();

            TempData["rejectCustomerRequest"] = "success";
            return RedirectToAction("CustomerRequest", new { status = OfferMeta.Status.rejected });
        }
        #endregion


        /*--------- Popup Dialog Box Partial view for User OffersController Dashboard Popup of offers-------------------*/     
        public ActionResult PartialPackageRequest()
        {
            // Returns the named partial with no model.
            return PartialView("PartialPackageRequest");
        }

        public ActionResult PartialRating(int? id)
        {
            // The id identifies an offer, and the ratings collected belong to that offer's owner,
            // not to the offer itself.
            var offer = db.Offers.Find(id);
            var vendorRatings = db.VendorRatings.Where(p => p.VendorId == offer.UserId);
            int totalRating = 0;
            int count = 0;
            foreach (var item in vendorRatings)
            {
                // Null ratings are skipped and are neither counted nor summed.
                if (item.Rating != null)
                {
                    count++;
                    totalRating = totalRating + item.Rating.Value;
                }
            }
            if (count != 0)
            {
                // The cast to decimal avoids integer division. For example, ratings 4, 5 and 5
                // give 14 / 3 = 4.666…, which rounds to 4.7. Decimal Math.Round rounds midpoints
                // to even, so 4.25 becomes 4.2.
                decimal average = ((decimal)totalRating / count);
                decimal rounded = Math.Round(average, 1);
                ViewBag.Rating = rounded;
            }
            else
                ViewBag.NotRated = "Not Rated";

            return PartialView();
        }
    }
}
