using Microsoft.AspNet.Identity.EntityFramework;
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using Rotativa;
using System.ComponentModel.DataAnnotations;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        private ApplicationDbContext db = new ApplicationDbContext();

        // POST: Admin/Admin/DecreaseLevelVender/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DecreaseLevelVender(string id)
        {
            ApplicationUser ui = getLoginUser();
            if (ui != null)
            {

                if (ui.LoginType == userType.admin)
                {

                    ViewBag.Panel = "Admin";
                    ViewBag.DisplayName = ui.DisplayName;
                    ViewBag.Image = ui.ImageUrl;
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
                else if (ui.LoginType == userType.staff)
                {
                    if (ui.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!ui.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = ui.DisplayName;
                    ViewBag.Image = ui.ImageUrl;
                    if (ui.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (ui.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (ui.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (ui.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (ui.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                   
                    if (ui.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (ui.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (ui.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                   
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
            ApplicationUser user = db.Users.Find(id);
            TimeZoneInfo tdadTimeZone = TimeZoneInfo.FindSystemTimeZoneById("US Mountain Standard Time");
            user.UpdatedAt = System.DateTime.Now;
            user.Level = VendorVM.VendorLevel.ordinary;
            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();
            TempData["decreaselevel"] = "success";
            return RedirectToAction("ViewVender", new { active = true });
        }
    }
}
