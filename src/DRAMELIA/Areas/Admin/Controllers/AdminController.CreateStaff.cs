/*
 * Serves the admin-area page that creates staff accounts. The GET action checks the signed-in
 * user, fills ViewBag menu flags and renders the form. The POST action repeats the same check,
 * validates the submitted StaffVM, requires at least one permission, and creates a staff-type
 * ApplicationUser through UserManager. Admins get every menu flag; staff members must be active
 * and hold StaffManagement, and only get flags for the permissions they hold. On success the
 * browser is redirected to ViewStaff; any failure re-renders the form with the posted model.
 */
using Rotativa;
using DRAMELIA.Areas.Admin.ViewModel;
using DRAMELIA.Models;
using System;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Renders the empty create-staff form once the signed-in user passes the role and
        /// permission checks below.
        /// </summary>
        public ActionResult CreateStaff()
        {
            // A null result is treated as nobody signed in and leads to the Login redirect in the
            // final else branch.
            var loginuser = getLoginUser();
            if (loginuser != null)
            {
                // Admins see every management menu, so each flag is set to true unconditionally.
                if (loginuser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loginuser.DisplayName;
                    ViewBag.Image = loginuser.ImageUrl;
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
                else if (loginuser.LoginType == userType.staff)
                {
                    // An inactive staff account is sent to LogOut rather than Home, so its session
                    // does not keep using the admin area.
                    if (loginuser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    else if (!loginuser.StaffManagement)
                    {
                        // Staff without StaffManagement may not create staff, so they are sent to
                        // the public home page.
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    else
                    {
                        ViewBag.DisplayName = loginuser.DisplayName;
                        ViewBag.Image = loginuser.ImageUrl;
                        // Each flag is set only when the matching permission is true; otherwise it
                        // is left unset in ViewBag. InvoiceManagement and OfferRequestManagement
                        // are never set on this path.
                        if (loginuser.AdManagement == true) { ViewBag.AdManagement = true; }
                        if (loginuser.BlogsManagement == true) { ViewBag.BlogsManagement = true; }
                        if (loginuser.CategoryManagement == true) { ViewBag.CategoryManagement = true; }
                        if (loginuser.CustomerManagement == true) { ViewBag.CustomerManagement = true; }
                        if (loginuser.OfferManagement == true) { ViewBag.OfferManagement = true; }
                        if (loginuser.PackageManagement == true) { ViewBag.PackageManagement = true; }
                        if (loginuser.StaffManagement == true) { ViewBag.StaffManagement = true; }
                        if (loginuser.VendorManagement == true) { ViewBag.VendorManagement = true; }
                    }
                }
                else
                {
                    // Any login type other than admin or staff is turned away to the public home
                    // page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }
            // Reached only after the guard above has passed, so loginuser is not null here.
            ViewBag.ImageAddress = loginuser.ImageUrl;
            return View();
        }

        /// <summary>
        /// Handles the submitted form; the anti-forgery attribute requires the token that the form
        /// posted.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> CreateStaff(StaffVM model)
        {
            // The guard and ViewBag setup are repeated here because the same view is rendered
            // again whenever validation or account creation fails.
            var loginuser = getLoginUser();
            if (loginuser != null)
            {
                if (loginuser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = loginuser.DisplayName;
                    ViewBag.Image = loginuser.ImageUrl;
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
                else if (loginuser.LoginType == userType.staff)
                {
                    if (loginuser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    else if (!loginuser.StaffManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }
                    else
                    {
                        ViewBag.DisplayName = loginuser.DisplayName;
                        ViewBag.Image = loginuser.ImageUrl;
                        if (loginuser.AdManagement == true) { ViewBag.AdManagement = true; }
                        if (loginuser.BlogsManagement == true) { ViewBag.BlogsManagement = true; }
                        if (loginuser.CategoryManagement == true) { ViewBag.CategoryManagement = true; }
                        if (loginuser.CustomerManagement == true) { ViewBag.CustomerManagement = true; }
                        if (loginuser.OfferManagement == true) { ViewBag.OfferManagement = true; }
                        if (loginuser.PackageManagement == true) { ViewBag.PackageManagement = true; }
                        if (loginuser.StaffManagement == true) { ViewBag.StaffManagement = true; }
                        if (loginuser.VendorManagement == true) { ViewBag.VendorManagement = true; }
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


            // An invalid model skips straight to the final View(model), so data-annotation errors
            // show on the form.
            if (ModelState.IsValid)
            {
                // Passes as soon as any one permission is true. For example, a form with only
                // BlogsManagement checked takes the else branch; a form with none checked gets the
                // error message.
                if (model.AdManagement != true && model.OfferManagement != true && model.PackageManagement != true && model.VendorManagement != true && model.BlogsManagement != true && model.CategoryManagement != true && model.CustomerManagement != true && model.StaffManagement != true)
                {
                    ViewBag.Error = "Atleast one field is required";
                    return View(model);
                }
                else
                {

                    //file uploading
                    string image = "";

                    // Without a file, image keeps its initial value and that is what gets stored
                    // as ImageUrl.
                    if (model.ImageFile != null)
                    {
                        // The string returned by UploadUserImage becomes the new user's ImageUrl.
                        image = UploadUserImage(model.ImageFile, true, 0);
                    }

                    //staff data
                    var staff = new ApplicationUser
                    {
                        UserName = model.Username,
                        Email = model.Email,
                        DisplayName = model.DisplayName,
                        Address = model.Address,
                        IsActive = true,
                        PhoneNumber = model.Phone,
                        LoginType = userType.staff,
                        CreatedBy = loginuser.Id,
                        AdManagement = model.AdManagement,
                        OfferManagement = model.OfferManagement,
                        PackageManagement = model.PackageManagement,
                        VendorManagement = model.VendorManagement,
                        BlogsManagement = model.BlogsManagement,
                        CategoryManagement = model.CategoryManagement,
                        CustomerManagement = model.CustomerManagement,
                        StaffManagement = model.StaffManagement,
                        ImageUrl = image,
                        CreatedAt = DateTime.Now
                    };

                    // UserManager hashes model.Password and saves the user; any rejection is
                    // reported through result rather than thrown.
                    var result = await UserManager.CreateAsync(staff, model.Password);
                    if (result.Succeeded)
                    {
                        // TempData survives the redirect, so ViewStaff can read this marker on the
                        // next request.
                        TempData["createstaff"] = "success";
                        return RedirectToAction("ViewStaff", new { active = true });
                    }
                    else
                    {
                        // Copies the creation errors for the view; execution then falls through to
                        // re-render the form with the posted values.
                        AddErrors(result);
                    }
                }
            }
            // Shared exit for invalid model state and failed creation; the ViewBag values set
            // above let the layout render its menus.
            return View(model);
        }
    }
}
