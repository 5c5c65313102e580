/*
 * Serves the admin-area page that lists customer accounts, showing either active or blocked ones
 * according to the request flag. It checks the signed-in user first. Admins get every menu flag
 * set, staff get only the flags their own permissions grant, and anyone else is redirected. It
 * then queries customers matching the flag and hands any pending block or reactivate messages to
 * the view.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models;
using Microsoft.AspNet.Identity.Owin;
using Rotativa;
namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// When active is true, active customer accounts are listed, and when it is false, blocked
        /// ones are. The same value is passed to the view as IsActive.
        /// </summary>
        public ActionResult ViewCustomer(bool active)
        {
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                if (loginUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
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
                else if (loginUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out, not just redirected, and this happens before
                    // any permission is looked at.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without customer permission are sent home, so past this check the
                    // CustomerManagement flag below is always set.
                    if (!loginUser.CustomerManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    // In this branch each flag is assigned only when the permission is true, and
                    // any flag left unassigned reads as null in the view.
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    if (loginUser.AdManagement)
                    { ViewBag.AdManagement = true; }
                    if (loginUser.BlogsManagement)
                    { ViewBag.BlogsManagement = true; }
                    if (loginUser.CategoryManagement)
                    { ViewBag.CategoryManagement = true; }
                    if (loginUser.CustomerManagement)
                    { ViewBag.CustomerManagement = true; }
                    if (loginUser.OfferManagement)
                    { ViewBag.OfferManagement = true; }
                    if (loginUser.PackageManagement)
                    { ViewBag.PackageManagement = true; }
                    if (loginUser.StaffManagement)
                    { ViewBag.StaffManagement = true; }
                    if (loginUser.VendorManagement)
                    { ViewBag.VendorManagement = true; }
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            ViewBag.IsActive = active;
            // The query is deferred and only runs against the database when ToList is called on
            // return.
            var customers = db.Users.Where(u => u.LoginType == userType.customer && u.IsActive == active);
            if (TempData["blockcustomer"] != null)
            {
                ViewBag.BlockCustomer = TempData["blockcustomer"].ToString();
                // The key is removed once copied, so the message appears only on this request.
                TempData.Remove("blockcustomer");
            }
            if (TempData["reactivatecustomer"] != null)
            {
                ViewBag.reActivateCustomer = TempData["reactivatecustomer"].ToString();
                TempData.Remove("reactivatecustomer");
            }
            return View(customers.ToList());
        }
    }
}
