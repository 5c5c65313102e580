/*
 * Returns the offer categories under one subcategory as JSON that GET requests may read, for
 * example to fill a dependent dropdown.
 */
using Microsoft.AspNet.Identity;
using DRAMELIA.Models.Offer;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferController : Controller
    {
        public ActionResult FillCategories(int? SubCategoryId)
        {
            // Every category row is loaded, trimmed to three fields, before filtering.
            var offerCategories = db.OfferCategories.Select(m => new { m.Id, m.Name, m.SubCategoryId }).ToList();
            // The filter runs in memory; a null argument matches only categories whose
            // SubCategoryId is also null, and no match yields an empty array.
            return Json(offerCategories.Where(m => m.SubCategoryId == SubCategoryId), JsonRequestBehavior.AllowGet);
        }

    }
}
