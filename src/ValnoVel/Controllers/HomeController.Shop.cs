/*
 * Builds the shop listing page. It first copies details of the user returned by getLoginUser into
 * ViewBag for the layout. It then uses the numeric filter to pick one criterion and loads the
 * matching active offers into a list for the view. Each other query parameter is read only by the
 * filter value that uses it.
 */
using DRAMELIA.Models.Offer;
using DRAMELIA.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity;

namespace ValnoVel.Controllers
{
    public partial class HomeController : Controller
    {

        /// <summary>
        /// Filter 1 reads categoryId, 2 reads subCategoryId, 3 reads both price bounds, 4 reads
        /// vendorId and 7 reads search_product. Parameters belonging to other filters are ignored.
        /// </summary>
        public ActionResult Shop(int? subCategoryId, decimal? minimumPrice, decimal? maximumPrice, int? categoryId, string vendorId, string search_product, int? filter)
        {
            var user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                // Vendors get their own Id as ViewBag.UserId. Vendor employees get their CreatedBy
                // value instead. Customers get no UserId at all.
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

            ICollection<Offers> offers;


            // When filter is null or matches no branch, every active offer is listed.
            if (filter == null)
            {
                offers = db.Offers.Where(d => d.IsActive == true).ToList();
            }
            else if (filter.Equals(1))
            {
                ViewBag.CatId = categoryId;
                offers = db.Offers.Where(d => d.IsActive == true && d.CategoryId == categoryId).ToList();

            }
            else if (filter.Equals(2))
            {
                offers = db.Offers.Where(d => d.IsActive == true && d.CategoryObject.SubCategoryId == subCategoryId).ToList();

            }
            else if (filter.Equals(3))
            {
                // Both bounds are inclusive. For example, a minimum of 100 and a maximum of 500
                // keeps offers priced at exactly 100 and at exactly 500.
                offers = db.Offers.Where(d => d.IsActive == true && d.UnitPrice >= minimumPrice && d.UnitPrice <= maximumPrice).ToList();

            }
            else if (filter.Equals(4))
            {
                ViewBag.VendorId = vendorId;
                offers = db.Offers.Where(d => d.IsActive == true && d.UserId == vendorId).ToList();
            }
            else if (filter.Equals(5))
            {
                ViewBag.Filter = "/Home/Shop?filter=5";
                // Both comparisons at 1000 are inclusive, so an offer priced exactly 1000 appears
                // under both filter 5 and filter 6.
                offers = db.Offers.Where(d => d.IsActive == true && d.UnitPrice >= 1000).ToList();
            }

            else if (filter.Equals(6))
            {
                ViewBag.Filter = "/Home/Shop?filter=6";
                offers = db.Offers.Where(d => d.IsActive == true && d.UnitPrice <= 1000).ToList();
            }
            else if (filter.Equals(7))
            {
                // This is a substring match on the offer Name.
                offers = db.Offers.Where(d => d.IsActive == true && d.Name.Contains(search_product)).ToList();
            }
            else
            {
                offers = db.Offers.Where(d => d.IsActive == true).ToList();
            }

            return View(offers);
        }
    }
}
