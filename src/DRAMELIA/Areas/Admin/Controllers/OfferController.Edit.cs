#region References
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Offer;
using System.Web.UI;
using DRAMELIA.Models.ViewModel;
using Rotativa;
using Microsoft.AspNet.Identity;
using System.Net.Mail;

#endregion

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        #region Update-offer
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(
       [Bind(Include = "Id,Name,Description,SalePrice,UnitPrice,IsActive,IsVerified,CategoryId,Thumbnail,CreatedAt,UpdatedAt,item,ExpiryDate,ItemLeft,InvoiceId,UserId")] Offers offers)
        {
            #region Signal R
            var whoLogin = getLoginUser();
            if (whoLogin != null)
            {
                #region Admin
                if (whoLogin.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = whoLogin.DisplayName;
                    ViewBag.Image = whoLogin.ImageUrl;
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
                #endregion
                #region Staff
                else if (whoLogin.LoginType == userType.staff)
                {
                    if (!whoLogin.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!whoLogin.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = whoLogin.DisplayName;
                    ViewBag.Image = whoLogin.ImageUrl;
                    if (whoLogin.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (whoLogin.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (whoLogin.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (whoLogin.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (whoLogin.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (whoLogin.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (whoLogin.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (whoLogin.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                #endregion
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            #endregion

            if (ModelState.IsValid)
            {
                offers.UpdatedAt = DateTime.Now;
                db.Entry(offers).State = EntityState.Modified;
                db.SaveChanges();
                TempData["editoffer"] = "success";
                return RedirectToAction("Index", new { active = true });
            }
            ViewBag.CategoryId = new SelectList(db.OfferCategories, "Id", "Name", offers.CategoryId);
            return View(offers);
        }
        #endregion
    }
}
