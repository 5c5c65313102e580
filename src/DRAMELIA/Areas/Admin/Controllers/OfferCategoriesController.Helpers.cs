/*
 * Helpers for the offer-category admin controller. They save uploaded category images under
 * /img/category/ with a timestamped name and reject uploads that are not images. When a thumbnail
 * is replaced, they delete the old file first. They also convert server time to Pakistan Standard
 * Time and look up the signed-in user. All of them share one database context, which Dispose
 * releases.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DRAMELIA.Models.Admin;
using DRAMELIA.Models;
using System.IO;
using System.Security.Policy;
using System.Web.UI.WebControls;
using Microsoft.AspNet.Identity;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferCategoriesController : Controller
    {
        /// <summary>
        /// One context per controller instance, used by the update path and the user lookup, and
        /// released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();
		        //First step is to save image in Directory

        private string UploadUserImage(HttpPostedFileBase file, bool isFirst, int id)
        {
            // Returns the site-relative path to store in the database, while the file itself is
            // written to the mapped physical path; isFirst false means replacing the thumbnail of
            // the category with the given id.
            string fileName, FileExtension, path;
            if (isFirst)
            {
                fileName = Path.GetFileNameWithoutExtension(file.FileName);
                // Validation throws before SaveAs, so a rejected upload writes nothing.
                FileExtension = GetImageExtension(file.FileName);
                // Appends year, minute, second and millisecond digits so repeated uploads of the
                // same name rarely collide; "logo.png" becomes "logo", nine digits, then ".png".
                fileName = fileName + DateTime.Now.ToString("yymmssfff") + FileExtension;
                path = "/img/category/" + fileName;
                fileName = Path.Combine(Server.MapPath("/img/category/"), fileName);
                file.SaveAs(fileName);
                return path;
            }
            else
            {
                //On update it saves the new file and removes the old file
                FileExtension = GetImageExtension(file.FileName);
                // Because the extension check above runs first, a rejected upload leaves the
                // existing thumbnail in place.
                var category = db.OfferCategories.Find(id);
                // The old file is removed before the new one is saved.
                RemoveFileFromServer(category.Thumbnail);
                fileName = Path.GetFileNameWithoutExtension(file.FileName);
                fileName = fileName + DateTime.Now.ToString("yymmssfff") + FileExtension;
                string path1 = "/img/category/" + fileName;
                fileName = Path.Combine(Server.MapPath("/img/category/"), fileName);
                file.SaveAs(fileName);
                return path1;
            }

        }

        private static string GetImageExtension(string uploadedName)
        {
            string extension = Path.GetExtension(uploadedName);
            // Requires a non-empty extension and a MIME type, mapped from the file name, that
            // starts with "image/".
            if (string.IsNullOrEmpty(extension) ||
                !MimeMapping.GetMimeMapping(uploadedName).StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                // Surfaces to the client as an HTTP 400 response.
                throw new HttpException(400, "The uploaded file is not a supported image type.");
            }
            return extension;
        }

        //Second step is to delete old file from directory if user update
        private bool RemoveFileFromServer(string path)
        {
            // A null path, a missing file or a delete that throws all yield false.
            if (path != null)
            {
                string fullPath = Request.MapPath(path);

                if (System.IO.File.Exists(fullPath))
                {
                    try
                    {
                        System.IO.File.Delete(fullPath);
                        return true;
                    }
                    catch (Exception exp) { }
                }
            }

            return false;
        }

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone
            // The target zone id must exist on the host, or the conversion throws.
            DateTime localTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return localTime;
        }

		 private ApplicationUser getLoginUser()
        {
            // Anonymous requests have no user id, so null is returned without querying.
            var userId = User.Identity.GetUserId();
            ApplicationUser user;
            if (userId != null)
            {
                user = db.Users.Find(userId);
                return user;
            }
            return null;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
