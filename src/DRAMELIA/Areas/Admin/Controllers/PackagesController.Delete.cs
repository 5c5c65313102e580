namespace DRAMELIA.Areas.Admin.Controllers {
    using Microsoft.CSharp.RuntimeBinder;
    using DRAMELIA.Models;
    using DRAMELIA.Models.Offer;
    using DRAMELIA.Models.Package;
    using System;
    using System.Data.Entity;
    using System.Web;
    using System.Web.Mvc;

    public partial class PackagesController : Controller {
        [HttpPost, ActionName("Delete"), ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id) {
            ApplicationUser loginUser = this.getLoginUser();
            if (loginUser != null) {
                if (loginUser.LoginType == userType.admin) {
                    dynamic viewBag = base.ViewBag;
                    viewBag.LoginType = "Admin";
                    viewBag = base.ViewBag;
                    viewBag.DisplayName = loginUser.DisplayName;
                    viewBag = base.ViewBag;
                    viewBag.Image = loginUser.ImageUrl;
                    viewBag = base.ViewBag;
                    viewBag.AdManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.BlogsManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.CategoryManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.CustomerManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.InvoiceManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.OfferManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.OfferRequestManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.PackageManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.StaffManagement = true;
                    viewBag = base.ViewBag;
                    viewBag.VendorManagement = true;
                } else {
                    if (loginUser.LoginType != userType.staff) {
                        return base.RedirectToAction("Index", "Home", new { Area = "" });
                    }
                    if (!loginUser.IsActive) {
                        return base.RedirectToAction("LogOut", "Account", new { Area = "" });
                    }
                    if (!loginUser.PackageManagement) {
                        return base.RedirectToAction("Index", "Home", new { Area = "" });
                    }
                    dynamic expandoBag2 = base.ViewBag;
                    expandoBag2.DisplayName = loginUser.DisplayName;
                    expandoBag2 = base.ViewBag;
                    expandoBag2.Image = loginUser.ImageUrl;
                    if (loginUser.AdManagement) {
                        dynamic expandoBag3 = base.ViewBag;
                        expandoBag3.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement) {
                        dynamic expandoBag4 = base.ViewBag;
                        expandoBag4.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement) {
                        dynamic expandoBag5 = base.ViewBag;
                        expandoBag5.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement) {
                        dynamic expandoBag6 = base.ViewBag;
                        expandoBag6.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement) {
                        dynamic expandoBag7 = base.ViewBag;
                        expandoBag7.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement) {
                        dynamic expandoBag8 = base.ViewBag;
                        expandoBag8.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement) {
                        dynamic expandoBag9 = base.ViewBag;
                        expandoBag9.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement) {
                        dynamic expandoBag10 = base.ViewBag;
                        expandoBag10.VendorManagement = true;
                    }
                }
            } else {
                return base.RedirectToAction("Login", "Account", new { Area = "" });
            }
            Packages packages = this.db.Packages.Find(new object[] { id });
            packages.IsActive = false;
            packages.UpdatedAt = new DateTime?(this.GetCurrentTime());
            this.db.Entry<Packages>(packages).State = EntityState.Modified;
            this.db.SaveChanges();
            base.TempData["expirepackage"] = "success";
            return base.RedirectToAction("Index", new { status = true });
        }
    }
}
