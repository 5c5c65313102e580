using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data.Entity;
using System.Net;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class PackagesController : Controller
    {
        // GET: /Admin/Packages/Delete/5
        public ActionResult Delete(int? id)
        {
            ApplicationUser AppUser = getLoginUser();
            #region Login User
            if (AppUser != null)
            {
                if (AppUser.LoginType == userType.admin)
                {
                    #region Admin
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = AppUser.DisplayName;
                    ViewBag.Image = AppUser.ImageUrl;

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
                    #endregion
                }
                else if(AppUser.LoginType == userType.staff)
                {
                    #region Staff
                    if(AppUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!AppUser.PackageManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    ViewBag.DisplayName = AppUser.DisplayName;
                    ViewBag.Image = AppUser.ImageUrl;
                    
                    if (AppUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }

                    if (AppUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (AppUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (AppUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (AppUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    if (AppUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (AppUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (AppUser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                    #endregion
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
            #endregion Login User

            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Packages packages = db.Packages.Find(id);
            if (packages == null)
            {
                return HttpNotFound();
            }
            return View(packages);
        }

        private ApplicationDbContext db = new ApplicationDbContext();

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            DateTime pstTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return pstTime;
        }
        private ApplicationUser getLoginUser()
        {
            string currentuserId = User.Identity.GetUserId();
            if (currentuserId != null)
            {
                ApplicationUser user = db.Users.Find(currentuserId);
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
