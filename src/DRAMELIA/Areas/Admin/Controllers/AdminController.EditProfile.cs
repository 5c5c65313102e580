/*
 * Handles the posted profile-edit form for the signed-in back-office user. It first loads the
 * login user and fills ViewBag with the header name, image and menu flags the layout needs. It
 * then copies the form fields onto the database copy of that user and saves. Admins get all menu
 * flags, and staff get the flags set on their account. Inactive staff are logged out, other user
 * types are sent home, and anonymous requests go to login.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using System;
using System.Data.Entity;
using System.Security.Cryptography;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class AdminController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditProfile(EditProfileViewModel model)
        {
            ApplicationUser currentUser = getLoginUser();

            if (currentUser != null)
            {
                if (currentUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = currentUser.DisplayName;
                    ViewBag.Image = currentUser.ImageUrl;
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
                else if (currentUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before anything from the form is saved.
                    if (currentUser.IsActive == false)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    ViewBag.DisplayName = currentUser.DisplayName;
                    ViewBag.Image = currentUser.ImageUrl;
                    // Flags not set here stay unset in ViewBag and so read as null in the view,
                    // which hides that section for the staff member.
                    if (currentUser.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (currentUser.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (currentUser.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (currentUser.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (currentUser.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (currentUser.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (currentUser.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (currentUser.VendorManagement == true)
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

            // The user is reloaded through this controller's context by id. The edits are applied
            // to this tracked entity, which is the one SaveChanges writes.
            ApplicationUser currentUser_DB = db.Users.Find(currentUser.Id);

            // ViewBag is filled before validation, so the form redisplayed at the end still has
            // its menu and header data.
            if (ModelState.IsValid)
            {
                currentUser_DB.DisplayName = model.DisplayName;
                currentUser_DB.Email = model.Email;
                currentUser_DB.Address = model.Address;
                currentUser_DB.PhoneNumber = model.Phone;

                string fileName = "";
                // When no file is posted, the stored ImageUrl is left unchanged.
                if (model.ImageFile != null)
                {
                    fileName = UploadUserImage(model.ImageFile, true, 0);
                    currentUser_DB.ImageUrl = fileName;
                }

                // Marking the entity Modified makes SaveChanges write all of its properties, not
                // only the four changed above.
                db.Entry(currentUser_DB).State = EntityState.Modified;
                db.SaveChanges();

                // Redirecting after a successful save means refreshing the browser does not post
                // the form again.
                return RedirectToAction("MyProfile", "Admin");
            }
            return View(model);
        }
    }
}
