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
        public ActionResult ViewCustomer(bool active)
        {
            var m = getLoginUser();
            if (m != null)
            {
                if (m.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = m.DisplayName;
                    ViewBag.Image = m.ImageUrl;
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
                else if (m.LoginType == userType.staff)
                {
                    if (!m.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!m.CustomerManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = m.DisplayName;
                    ViewBag.Image = m.ImageUrl;
                    if (m.AdManagement)
                    { ViewBag.AdManagement = true; }
                    if (m.BlogsManagement)
                    { ViewBag.BlogsManagement = true; }
                    if (m.CategoryManagement)
                    { ViewBag.CategoryManagement = true; }
                    if (m.CustomerManagement)
                    { ViewBag.CustomerManagement = true; }
                    if (m.OfferManagement)
                    { ViewBag.OfferManagement = true; }
                    if (m.PackageManagement)
                    { ViewBag.PackageManagement = true; }
                    if (m.StaffManagement)
                    { ViewBag.StaffManagement = true; }
                    if (m.VendorManagement)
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
            var customers = db.Users.Where(u => u.LoginType == userType.customer && u.IsActive == active);
            if (TempData["blockcustomer"] != null)
            {
                ViewBag.BlockCustomer = TempData["blockcustomer"].ToString();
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
