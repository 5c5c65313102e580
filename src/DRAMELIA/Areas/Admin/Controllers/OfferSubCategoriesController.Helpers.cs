using System;
using System.Data.Entity;
using System.IO;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class OfferSubCategoriesController : Controller
    {
        ApplicationDbContext db = new ApplicationDbContext();

        private string UploadUserImage(HttpPostedFileBase file, Boolean isFirst, int id)
        {
            string pic;
            string path;
            // Only files whose extension maps to an image type are stored.
            string mimeType = MimeMapping.GetMimeMapping(Path.GetFileName(file.FileName));
            if (!mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                // This throws before anything is deleted or saved, so a rejected upload leaves the
                // existing thumbnail in place.
                throw new HttpException(400, "The uploaded file is not an image.");
            }
            if (isFirst)
            {
                // Get filename.
                pic = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
                // Get file extension.
                string extension = Path.GetExtension(file.FileName);
                // Create filename.
                pic = pic + DateTime.Now.ToString("yymmssfff") + extension;
                // Map a virtual path to a physical path.
                path = "/img/subcategory/" + pic; 
                // Get file path to be uploaded.
                pic = Path.Combine(Server.MapPath("/img/subcategory/"), pic); 
            // If save is successful, return the file name.
            file.SaveAs(pic);
                // The virtual path is returned, not the physical one, so it can be stored and
                // later passed to RemoveFileFromServer.
                return path;
            }
            else
            {
                // A missing id makes Find return null, and reading Thumbnail then throws before
                // the new file is saved.
                var subCategory = db.OfferSubCategories.Find(id);

                // The old thumbnail is removed first; if the save below fails, the record keeps
                // pointing at a deleted file.
                RemoveFileFromServer(subCategory.Thumbnail);

                // Get filename.
                pic = Path.GetFileNameWithoutExtension(file.FileName);
                // Get file extension.
                string extension = Path.GetExtension(file.FileName);
                // Create filename.
                pic = pic + DateTime.Now.ToString("yymmssfff") + extension;
                // Map a virtual path to a physical path.
                path = "/img/subcategory/" + pic;
                // Get file path to be uploaded.
                pic = Path.Combine(Server.MapPath("/img/subcategory/"), pic);
                // If save is successful, return the file name.
                file.SaveAs(pic);
                return path;
            }
        }

        /// <summary>
        /// Returns true only when a file existed and was deleted. A null path, a missing file or a
        /// failed delete all give false, and delete errors are swallowed.
        /// </summary>
        private bool RemoveFileFromServer(string path)
        {
            if (path != null)
            {
                var fullPath = Request.MapPath(path);

                if (System.IO.File.Exists(fullPath))
                {
                    try
                    {
                        System.IO.File.Delete(fullPath);
                        return true;
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return false;
        }

        private ApplicationUser getLoginUser()
        {
            string userId = User.Identity.GetUserId();
            // Anonymous requests have no user id, so they get null without a database query.
            if (userId != null)
            {
                ApplicationUser user = db.Users.Find(userId);
                return user;
            }
            return null;
        }

        protected DateTime GetCurrentTime()
        {
            DateTime now = DateTime.Now;

            // The local server clock is converted, so the result does not depend on the host's own
            // time zone.
            DateTime date = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, TimeZoneInfo.Local.Id, "Pakistan Standard Time");
            return date;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller owns this context, so it is released along with the controller.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
