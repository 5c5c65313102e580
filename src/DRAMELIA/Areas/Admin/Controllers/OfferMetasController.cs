/*
 * Lists offer purchase records by status for the admin area, lets an offer manager approve or
 * reject them, and lists paid records. Index and OfferSale find the signed-in user, redirect
 * anyone who is not an admin or active staff with offer rights, and set ViewBag flags for the
 * view. ApprovePayment and RejectPayment are gated by AdminGate.Refusal, stamp and save the
 * record, then redirect to Index with the new status and a TempData flag that Index moves into
 * ViewBag. Every action shares the one context field, which is released when the controller is
 * disposed.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Offer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public class OfferMetasController : Controller
    {
        /// <summary>
        /// MVC builds a new controller per request, so this context lives for one request, and
        /// every lookup and save in an action goes through it.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();


        // GET: Admin/OfferMetas
        public ActionResult Index(OfferMeta.Status status)
        {
            var login_user = getLoginUser();

            // A null user means no one is signed in or the id matched no row, and either sends the
            // visitor to the login page.
            if (login_user != null)
            {
                //ADMIN LOGIN

                if (login_user.LoginType == userType.admin)
                {
                    // Admins get every menu flag set to true, and only admins get LoginType set.
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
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

                //STAFF LOGIN
                else if (login_user.LoginType == userType.staff)
                {

                    // Inactive staff are logged out before their offer permission is checked.
                    if (login_user.IsActive == false)
                    {

                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    // Staff without offer rights are sent home, so the OfferManagement check below
                    // always passes for staff who reach it.
                    if (!login_user.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
                   

                    // Only flags the staff member holds are set; unset ViewBag entries read as
                    // null in the view.
                    if (login_user.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }

                    if (login_user.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (login_user.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (login_user.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (login_user.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    if (login_user.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (login_user.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (login_user.VendorManagement == true)
                    {
                        ViewBag.VendorManagement = true;
                    }
                }
                else
                {
                    // Any other login type is sent home.
                    return RedirectToAction("Index", "Home", new { area = "" });
                }
            }
            else
            {
                return RedirectToAction("Login", "Account", new { area = "" });
            }

            // The selected status is passed back so the view can show which list is open.
            ViewBag.Status = status;
            // Include loads OfferObject in the same query, and the filter keeps rows whose
            // IsActive equals the status asked for. The query runs only at ToList below.
            var offerMetas = db.OfferMetas.Include(o => o.OfferObject).Where(s=>s.IsActive==status);
            // TempData is read and then removed so the success message shows on this one page load
            // after the redirect.
            if (TempData["approverequest"] != null)
            {
                ViewBag.ApproveRequest = TempData["approverequest"].ToString();
                TempData.Remove("approverequest");
            }
            if (TempData["rejectrequest"] != null)
            {
                ViewBag.RejectRequest = TempData["rejectrequest"].ToString();
                TempData.Remove("rejectrequest");
            }

            return View(offerMetas.ToList());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApprovePayment(int id, OfferMeta offerMeta)
        {
            // A non-null refusal is returned unchanged, and the record is not touched.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.OfferManagement);
            if (refusal != null)
            {
                return refusal;
            }
            // The posted offerMeta is replaced by the stored row, so form values other than id are
            // ignored.
            offerMeta = db.OfferMetas.Find(id);
            offerMeta.UpdatedAt = GetCurrentTime();
            offerMeta.IsActive = OfferMeta.Status.approvedbyadmin;
            // Marking the entry Modified makes SaveChanges write every column of the row.
            db.Entry(offerMeta).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            TempData["approverequest"] = "success";
            // The status goes as an int route value that binds back to the enum parameter of
            // Index, so the user lands on the approved list.
            return RedirectToAction("Index", new { status = (int)OfferMeta.Status.approvedbyadmin });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RejectPayment(int id, OfferMeta offerMeta)
        {
            // Uses the same gate as ApprovePayment with the OfferManagement flag.
            var refusal = AdminGate.Refusal(getLoginUser(), u => u.OfferManagement);
            if (refusal != null)
            {
                return refusal;
            }
            offerMeta = db.OfferMetas.Find(id);
            offerMeta.UpdatedAt = GetCurrentTime();
            // Rejection also clears Paid, which drops the record from OfferSale.
            offerMeta.IsActive = OfferMeta.Status.rejected;
            offerMeta.Paid = false;
            db.Entry(offerMeta).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // The rejected quantity goes back to the offer's stock. For example, ItemLeft 3 and
            // Quantity 2 give ItemLeft 5. This runs as a second SaveChanges, so the status change
            // is already stored before the stock update.
            var offers = db.Offers.Find(offerMeta.OfferId);
            offers.ItemLeft = offers.ItemLeft + offerMeta.Quantity;
            db.Entry(offers).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            TempData["rejectrequest"] = "success";
            // Redirects to the rejected list, where Index shows the reject message.
            return RedirectToAction("Index", new { status = (int)OfferMeta.Status.rejected });
        }


        //Offer sale
        // GET: Admin/OfferMetas/OfferSale
        public ActionResult OfferSale()
        {
            // Uses the same login and permission checks as Index.
            var login_user = getLoginUser();

            if (login_user != null)
            {
                //ADMIN LOGIN

                if (login_user.LoginType == userType.admin)
                {
                    ViewBag.LoginType = "Admin";
                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;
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

                //STAFF LOGIN
                else if (login_user.LoginType == userType.staff)
                {

                    if (login_user.IsActive == false)
                    {

                        return RedirectToAction("LogOut", "Account", new { area = "" });
                    }
                    if (!login_user.OfferManagement)
                    {
                        return RedirectToAction("Index", "Home", new { area = "" });
                    }

                    ViewBag.DisplayName = login_user.DisplayName;
                    ViewBag.Image = login_user.ImageUrl;


                    if (login_user.AdManagement == true)
                    {
                        ViewBag.AdManagement = true;
                    }

                    if (login_user.BlogsManagement == true)
                    {
                        ViewBag.BlogsManagement = true;
                    }

                    if (login_user.CategoryManagement == true)
                    {
                        ViewBag.CategoryManagement = true;
                    }

                    if (login_user.CustomerManagement == true)
                    {
                        ViewBag.CustomerManagement = true;
                    }

                    if (login_user.OfferManagement == true)
                    {
                        ViewBag.OfferManagement = true;
                    }

                    if (login_user.PackageManagement == true)
                    {
                        ViewBag.PackageManagement = true;
                    }

                    if (login_user.StaffManagement == true)
                    {
                        ViewBag.StaffManagement = true;
                    }

                    if (login_user.VendorManagement == true)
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

           
            // Lists every record with Paid true whatever its status, and without Include, so
            // OfferObject is not loaded in this query.
            var offerMetas = db.OfferMetas.Where(s=>s.Paid==true);
            return View(offerMetas.ToList());
        }


        private ApplicationUser getLoginUser()
        {
            // GetUserId reads the id from the authenticated identity and gives null when no user
            // is signed in.
            var userId = User.Identity.GetUserId();

            if (userId != null)
            {
                // Find looks up the user by primary key and gives null when no row matches.
                var login_user = db.Users.Find(userId);

                return login_user;
            }
            else
            {
                return null;
            }
        }
        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = System.DateTime.Now;

            // Converts server local time to Pakistan Standard Time using the Windows zone ids, so
            // stored timestamps do not depend on the server's zone.
            DateTime pstTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");

            return pstTime;
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on an explicit dispose, not during finalization.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
