/*
 * Lists offers in the admin area, filtered by their active flag, after checking who is logged in.
 * Admins get every menu flag set on the ViewBag. Staff must be active and hold offer rights, and
 * get only the menu flags they hold. Anyone else is redirected. A one-time "offerBlock" message is
 * handed to the view, then the matching offers are loaded with their category.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web.Mvc;
using System.Web.UI;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        // GET: Admin/Offer
        public ActionResult Index(bool active)
        {
            // A null user means nobody is logged in, which leads to the login redirect at the end
            // of this block.
            ApplicationUser user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    ViewBag.AdManagement = true;
                    ViewBag.BlogsManagement = true;
                    ViewBag.CategoryManagement = true;
                    ViewBag.CustomerManagement = true;
                    ViewBag.InvoiceManagement = true;
                    ViewBag.OfferManagement = true;
                    ViewBag.OfferRequestManagement = true;
                    ViewBag.PackageManagement = true;
                    ViewBag.StaffManagement = true;
                    ViewBag.VendorManagement = true;

                }
                else if(user.LoginType==userType.staff)
                {
                    // Inactive staff are logged out before any permission check, so a deactivated
                    // account cannot reach this page.
                    if (!user.IsActive)
                    {
                        return RedirectToAction("LogOut","Account",new { area = "" });
                    }
                    if (!user.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    // Each staff menu flag is set only when the user holds that right; otherwise
                    // the ViewBag property stays null. This branch never sets LoginType,
                    // InvoiceManagement or OfferRequestManagement.
                    if (user.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (user.BlogsManagement)
                    {
                       ViewBag.BlogsManagement = true;
                    }
                    if (user.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (user.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    // This is always true here, because the earlier check returned for staff
                    // without offer rights.
                    if (user.OfferManagement)
                    {
                       ViewBag.OfferManagement = true;
                    }
                    if (user.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (user.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (user.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }

                }
                else
                {
                    // Any login type other than admin or staff is sent to the public home page.
                    return RedirectToAction("Index", "Home", new {area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account",new { area = "" });
            }

            // Removing the TempData entry after copying it means the message is shown on this
            // render only.
            if (TempData["offerBlock"]!=null)
            {
                ViewBag.offerBlock = TempData["offerBlock"].ToString();
                TempData.Remove("offerBlock");

            }


            if (active)
            {
                // The title follows the filter: active=false gives "Expire".
                ViewBag.Title = "Active";

            }
            else
            {
                ViewBag.Title = "Expire";

            }

            // Include loads each offer's category in the same query, and ToList runs the query
            // before the view renders.
            var offers = db.Offers.Where(s => s.IsActive == active).Include(o => o.CategoryObject);
            return View(offers.ToList());
        }


    }
}
