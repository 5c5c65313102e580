/*
 * Lets an admin or an active staff member assign a package to a vendor and list vendor-package
 * records by status. Every action first calls getLoginUser and runs the same gate: with no user it
 * redirects to Login, inactive staff go to LogOut, and any other user type goes to Home. Admins
 * get every ViewBag menu flag, while staff get only the flags their own permissions allow. The GET
 * Create fills dropdowns of active packages and active vendors. The POST Create copies price,
 * limits and validity from the chosen package into the new record, marks it approved and paid,
 * saves it through db and redirects to Index filtered to approved.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Package;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class VendorPackagesController : Controller
    {
        #region New Package
        // GET: Admin/VendorPackages/Create
        public ActionResult Create()
        {
            // A null result means nobody is signed in, which the else branch below turns into a
            // redirect to Login.
            ApplicationUser LoginUser = getLoginUser();

            if (LoginUser != null)
            {
                // The admin branch is the only one that sets InvoiceManagement,
                // OfferRequestManagement and LoginType; the staff branch never sets them.
                if (LoginUser.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = LoginUser.DisplayName;
                    ViewBag.Image = LoginUser.ImageUrl;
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
                else if (LoginUser.LoginType == userType.staff)
                {
                    // Inactive staff are logged out before any view data is prepared.
                    if (!LoginUser.IsActive)
                    {
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }

                    ViewBag.DisplayName = LoginUser.DisplayName;
                    ViewBag.Image = LoginUser.ImageUrl;

                    // Each flag is set only when the permission is true, so a missing permission
                    // leaves that ViewBag entry unset rather than false.
                    if (LoginUser.AdManagement)
                    {
                        ViewBag.AdManagement = true;
                    }
                    if (LoginUser.BlogsManagement)
                    {
                        ViewBag.BlogsManagement = true;
                    }
                    if (LoginUser.CategoryManagement)
                    {
                        ViewBag.CategoryManagement = true;
                    }
                    if (LoginUser.CustomerManagement)
                    {
                        ViewBag.CustomerManagement = true;
                    }
                    if (LoginUser.OfferManagement)
                    {
                        ViewBag.OfferManagement = true;
                    }
                    if (LoginUser.PackageManagement)
                    {
                        ViewBag.PackageManagement = true;
                    }
                    if (LoginUser.StaffManagement)
                    {
                        ViewBag.StaffManagement = true;
                    }
                    if (LoginUser.VendorManagement)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any LoginType other than admin or staff, such as vendor, is sent to the
                    // public home page.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }

            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // Only active packages are offered; the query runs against the database when the
            // foreach enumerates it.
            var packages = db.Packages.Where(p => p.IsActive == true);
            List<SelectListItem> packageList = new List<SelectListItem>();
            foreach (var item in packages)
            {
                packageList.Add(new SelectListItem
                {
                    Text = item.Name,
                    Value = item.Id.ToString(),
                });
            }
            ViewBag.PackageId = packageList;
            // Only active users of vendor type can be chosen; their Id is already a string and is
            // used unchanged as the option value.
            var vendors = db.Users.Where(u => u.LoginType == userType.vendor && u.IsActive == true);

            List<SelectListItem> vendorList = new List<SelectListItem>();
            foreach (var item in vendors)
            {
                vendorList.Add(new SelectListItem
                {
                    Text = item.UserName,
                    Value = item.Id,
                });
            }
            // The ViewBag keys match the bound property names UserId and PackageId, so the posted
            // selections land in those properties.
            ViewBag.UserId = vendorList;
            return View();
        }
        #endregion

        /// <summary>
        /// The POST requires the anti-forgery token and binds only UserId and PackageId, so every
        /// other field of the record is set by the code below.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "UserId,PackageId")] VendorPackages vendorPackages)
        {
            var user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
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
                else if (user.LoginType == userType.staff)
                {
                    if (user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    if (user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            // Fields are filled in only after UserId and PackageId pass validation.
            if (ModelState.IsValid)
            {
                // The chosen package is the source for every derived value on the new record.
                Packages package = db.Packages.Find(vendorPackages.PackageId);
                // The signed-in admin or staff member is stored as the one who made the
                // assignment.
                vendorPackages.AssignBy = user.Id;
                vendorPackages.AssignDate = DateTime.Today;
                // Expiry is today plus the package's Days, for example today plus 30 days when
                // Days is 30; a package with no Days gives a record with no expiry date.
                vendorPackages.ExpireDate = package.Days == null ? (DateTime?)null : DateTime.Today.AddDays(package.Days.Value);
                vendorPackages.TotalBill = package.Price;
                // Records created here skip the pending state and are approved and marked paid at
                // once.
                vendorPackages.Status = VendorPackages.InvoiceStatus.approved;
                vendorPackages.IsPaid = true;
                // The package's maximum offer and ad counts become the vendor's starting remaining
                // counts.
                vendorPackages.OfferLeft = package.MaxOfferLimit;
                vendorPackages.AdLeft = package.MaxAdLimit;
                // The package's day count is also kept on the record as its validity.
                vendorPackages.InvoiceValidity = package.Days;
                db.VendorPackages.Add(vendorPackages);
                db.SaveChanges();
                // The redirect passes the approved status, so Index lists the status the new
                // record was saved with.
                return RedirectToAction("Index", new { status = VendorPackages.InvoiceStatus.approved });
            }
            // When validation fails, both dropdowns are rebuilt; ToList loads the rows first so
            // the SelectListItem projection runs in memory.
            ViewBag.PackageId = db.Packages.Where(p => p.IsActive == true).ToList().Select(p => new SelectListItem { Text = p.Name, Value = p.Id.ToString() }).ToList();
            ViewBag.UserId = db.Users.Where(u => u.LoginType == userType.vendor && u.IsActive == true).ToList().Select(u => new SelectListItem { Text = u.UserName, Value = u.Id }).ToList();
            // The posted model is returned so the form keeps the user's selections.
            return View(vendorPackages);
        }

        // GET: Admin/VendorPackages?status=pending
        public ActionResult Index(VendorPackages.InvoiceStatus status)
        {
            var user = getLoginUser();
            if (user != null)
            {
                if (user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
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
                else if (user.LoginType == userType.staff)
                {
                    if (user.IsActive == false)
                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    ViewBag.DisplayName = user.DisplayName;
                    ViewBag.Image = user.ImageUrl;
                    if (user.AdManagement)
                        ViewBag.AdManagement = true;
                    if (user.BlogsManagement)
                        ViewBag.BlogsManagement = true;
                    if (user.CategoryManagement)
                        ViewBag.CategoryManagement = true;
                    if (user.CustomerManagement)
                        ViewBag.CustomerManagement = true;
                    if (user.OfferManagement)
                        ViewBag.OfferManagement = true;
                    if (user.PackageManagement)
                        ViewBag.PackageManagement = true;
                    if (user.StaffManagement)
                        ViewBag.StaffManagement = true;
                    if (user.VendorManagement)
                        ViewBag.VendorManagement = true;
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
                return RedirectToAction("Login", "Account", new { area = "" });
            // The requested status is handed to the view so it can show which filter is active.
            ViewBag.Status = status;
            // Only records whose Status exactly equals the requested value are listed.
            return View(db.VendorPackages.Where(p => p.Status == status).ToList());
        }
    }
}
