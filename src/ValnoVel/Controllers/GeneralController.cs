/*
 * Serves a set of mostly static pages and one maintenance action. Each page action loads the
 * signed-in user through getLoginUser, which reads the identity's user id and finds the record in
 * the controller's single ApplicationDbContext. It then fills ViewBag with a login flag, display
 * name, image, login type and, for vendors and vendor employees, a user id for the view's header.
 * The maintenance action steps through approved vendor packages, counts their validity down by one
 * and marks those that reach zero as expired. The context lives as long as the controller instance
 * and is released in Dispose.
 */
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using DRAMELIA.Models;
using DRAMELIA.Models.Package;

namespace ValnoVel.Controllers
{
	public class GeneralController : Controller
	{
		/// <summary>
		/// Shared by every action and by getLoginUser within one request's controller instance;
		/// Dispose releases it, so it must not be handed out beyond the request.
		/// </summary>
		readonly ApplicationDbContext db = new ApplicationDbContext();
		public ActionResult Index()
		{
			// Null for anonymous visitors, in which case no ViewBag values are set and the view
			// must cope with all of them missing.
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                // Only the three known login types set a label; any other value leaves LoginType
                // unset. The labels are compared as exact strings, and vendorEmployee keeps its
                // lowercase spelling, unlike Vendor and Customer.
                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    // A vendor's UserId is its own account Id; customers get no UserId at all.
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                   
                }
                else if(user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    // An employee's UserId is taken from CreatedBy rather than the employee's own
                    // Id.
                    ViewBag.UserId = user.CreatedBy;
                }
			}
	    
		    return View();
		}

		// Run by a scheduler on this machine; any other caller is refused.
		public ActionResult CroneJob()
		{
			// Remote callers get a 404 rather than a refusal message, so the action looks absent
			// to them.
			if (!Request.IsLocal)
			{
				return HttpNotFound();
			}
			// ToList loads every approved package before any change is saved, so SaveChanges
			// inside the loop does not run while this query is still being read.
			var invoices = db.VendorPackages.Where(p => p.Status == VendorPackages.InvoiceStatus.approved).ToList();
			foreach (var invoice in invoices)
			{
				// A package already at zero is expired without a further decrement.
				if (invoice.InvoiceValidity == 0)
				{
					invoice.Status = VendorPackages.InvoiceStatus.expired;
					db.Entry(invoice).State = System.Data.Entity.EntityState.Modified;
					db.SaveChanges();
				}
				else
				{
					// Null validity stays null, so that package is counted down and expired by no
					// run. Otherwise it drops by one: 3 becomes 2 and the package stays approved.
					invoice.InvoiceValidity = (invoice.InvoiceValidity == null) ? null : invoice.InvoiceValidity - 1;
					db.Entry(invoice).State = System.Data.Entity.EntityState.Modified;
					// Each package is saved on its own, so a failure partway through leaves the
					// packages already processed committed.
					db.SaveChanges();
					// Checking again after the decrement lets a package at 1 become 0 and expire
					// in the same run instead of waiting for the next one.
					if (invoice.InvoiceValidity == 0)
					{
						invoice.Status = VendorPackages.InvoiceStatus.expired;
						db.Entry(invoice).State = System.Data.Entity.EntityState.Modified;
						db.SaveChanges();
					}
				}
			}

            // The view is rendered after all packages are processed. Only approved packages were
            // loaded, so expired ones are not touched again.
            return View();
		}


		/// <summary>
		/// Fills the same ViewBag header fields as Index. A change to those fields has to be
		/// repeated in every page action.
		/// </summary>
		public ActionResult TAC()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}


		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the restriction page.
		/// </summary>
		public ActionResult Restriction()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}


		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the warranty page.
		/// </summary>
		public ActionResult Warranty()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}



		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the limitation page.
		/// </summary>
		public ActionResult Limitation()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}



		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the definition page.
		/// </summary>
		public ActionResult Definition()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}





		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the payment term page.
		/// </summary>
		public ActionResult PaymentTerm()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}




		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the use of information page.
		/// </summary>
		public ActionResult UseOfInformation()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}


		/// <summary>
		/// Same user lookup and ViewBag setup as Index, for the privacy policy page.
		/// </summary>
		public ActionResult PrivacyPolicy()
		{
			ApplicationUser user = getLoginUser();
            if (user != null)
            {
                ViewBag.IsLogin = "LoggedIN";
                ViewBag.DisplayName = user.DisplayName;
                ViewBag.ImageAddress = user.ImageUrl;

                if (user.LoginType == userType.vendor)
                {
                    ViewBag.LoginType = "Vendor";
                    ViewBag.UserId = user.Id;
                }
                else if (user.LoginType == userType.customer)
                {
                    ViewBag.LoginType = "Customer";
                }
                else if (user.LoginType == userType.vendorEmployee)
                {
                    ViewBag.LoginType = "vendorEmployee";
                    ViewBag.UserId = user.CreatedBy;
                }
            }
            return View();
		}

		/// <summary>
		/// Returns null for unauthenticated requests. It can also return null when the identity's
		/// id has no matching row, and callers treat both cases the same way.
		/// </summary>
		ApplicationUser getLoginUser()
		{
			string userId = User.Identity.GetUserId();
			if (userId != null)
			{
				// Find checks entities already tracked by this context before querying the
				// database.
				ApplicationUser user = db.Users.Find(userId);
				return user;
			}
			else
				return null;
		}

		protected override void Dispose(bool disposing)
		{
			// The context is disposed only on an explicit dispose and not during finalization, as
			// the standard dispose pattern requires.
			if (disposing)
			{
				db.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
