using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using System.Net;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System.Security.Cryptography;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult BlockCategory(int? id)
        {
            var getUser = getLoginUser();
            if (getUser != null)
            {
                if (getUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = getUser.DisplayName;
                    ViewBag.Image = getUser.ImageUrl;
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
                else if (getUser.LoginType == userType.staff)
                {
                    if (getUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!getUser.CategoryManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = getUser.DisplayName;
                    ViewBag.Image = getUser.ImageUrl;
                    if (getUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (getUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (getUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (getUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (getUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (getUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (getUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (getUser.VendorManagement == true)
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

            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OfferCategory offerCategory = db.OfferCategories.Find(id);
            if (offerCategory == null)
            {
                return HttpNotFound();
            }
            offerCategory.IsActive = false;
            offerCategory.UpdatedAt = GetCurrentTime();
            db.Entry(offerCategory).State = EntityState.Modified;
            db.SaveChanges();
            return RedirectToAction("Index", new { status = false });
        }
    }
}
