/*
 * Handles the posted form that creates a vendor account. The logged-in user is checked first:
 * admins get every menu flag in ViewBag, staff get only the flags their own permissions allow, and
 * anyone else is redirected. A valid form then has its optional image uploaded and becomes a new
 * active vendor user through UserManager. Success redirects to the vendor list, and failure shows
 * the form again.
 */
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models;
using System;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Only answers POST requests that carry a matching anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> CreateVender(VendorVM model)
        {
            // A null result means nobody is logged in, which leads to the login redirect in the
            // final else branch.
            var loginUser = getLoginUser();
            if (loginUser != null)
            {
                //Admin
                if (loginUser.LoginType == userType.admin)
                {
                    // Admins see every management section, so each menu flag is set to true
                    // unconditionally.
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
                //Staff
                else if (loginUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out instead of only being blocked from this page.
                    if (!loginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without the vendor permission cannot create vendors and are sent to
                    // the public home page.
                    if (!loginUser.VendorManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    ViewBag.DisplayName = loginUser.DisplayName;
                    ViewBag.Image = loginUser.ImageUrl;
                    // Each flag is set only when the permission holds, so the view must treat a
                    // missing flag as false.
                    if (loginUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (loginUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (loginUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (loginUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (loginUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (loginUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (loginUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (loginUser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any other login type, such as a vendor, is not allowed in the admin area.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            
            // The ViewBag flags are filled before validation, so the form shown again at the end
            // still has its menu.
            if (ModelState.IsValid)
            {
                // With no uploaded file the account is stored with an empty image URL.
                string imagepath = "";
                if (model.ImageFile != null)
                {
                    imagepath = UploadUserImage(model.ImageFile, true, 0);
                }
                // New vendors start active at the ordinary level, and the admin or staff user who
                // created them is recorded.
                ApplicationUser user = new ApplicationUser()
                {
                    UserName = model.Username,
                    Email = model.Email,
                    DisplayName = model.DisplayName,
                    Address = model.Address,
                    IsActive = true,
                    PhoneNumber = model.Phone,
                    LoginType = userType.vendor,
                    Level = VendorVM.VendorLevel.ordinary,
                    CreatedBy = loginUser.Id,
                    ImageUrl = imagepath,
                    CreatedAt = DateTime.Now
                };
                // The password goes to UserManager separately rather than onto the user object,
                // and a failed result carries its errors.
                var result = await UserManager.CreateAsync(user, model.Password);
                if (result.Succeeded)
                {
                    // TempData lasts through the redirect so the vendor list can show a success
                    // message once.
                    TempData["message"] = "success";                    
                    return RedirectToAction("ViewVender", new { active = true });
                }
                AddErrors(result);
            }
            // Reached when validation or account creation failed, so the entered values are shown
            // again.
            return View(model);
        }
    }
}
