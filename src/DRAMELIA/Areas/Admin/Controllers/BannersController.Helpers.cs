/*
 * Saves uploaded banner images under /img/Banner with a timestamped file name and returns the
 * site-relative path for storing on the banner. When replacing an image, it first looks up the
 * existing banner through the shared db context and deletes its Thumbnail file via
 * RemoveFileFromServer. It also converts server time to Pakistan Standard Time and disposes the
 * context along with the controller.
 */
using DRAMELIA.Models;
using DRAMELIA.Models.Admin;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace DRAMELIA.Areas.Admin.Controllers
{
    public partial class BannersController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by these helpers and released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        private string UploadUserImage(HttpPostedFileBase file, bool isFirst, int id)
        {
            if (isFirst)
            {
                string _FileName = Path.GetFileNameWithoutExtension(file.FileName);

                string _Extension = Path.GetExtension(file.FileName);

                // The yymmssfff format appends two-digit year, minutes, seconds and milliseconds,
                // so "photo.jpg" uploaded in 2024 at minute 30, second 15, ms 123 becomes
                // "photo243015123.jpg".
                _FileName = _FileName +  DateTime.Now.ToString("yymmssfff") + _Extension;

                // This relative path is what callers store; the mapped physical path below is used
                // only for saving.
                string _path = "/img/Banner/" + _FileName;

                _FileName = Path.Combine(Server.MapPath("/img/Banner/"), _FileName);

                file.SaveAs(_FileName);

                return _path;
            }

            else
            {
                // id must match an existing banner, since Thumbnail is read from the result
                // without a null check.
                Banner banner = db.Banners.Find(id);

                RemoveFileFromServer(banner.Thumbnail);

                string _FileName = Path.GetFileNameWithoutExtension(file.FileName);

                string _Extension = Path.GetExtension(file.FileName);

                _FileName = _FileName +  DateTime.Now.ToString("yymmssfff") + _Extension;

                string _path = "/img/Banner/" + _FileName;

                _FileName = Path.Combine(Server.MapPath("/img/Banner/"), _FileName);

                file.SaveAs(_FileName);

                return _path;
            }
        }
        private bool RemoveFileFromServer(string path)
        {
            // Returns true only after an actual delete; a null path, a missing file or an
            // exception from Delete all give false.
            if (path != null)
            {
                string fullPath = Request.MapPath(path);
                if (!System.IO.File.Exists(fullPath))
                {
                    return false;
                }
                try
                {

                    System.IO.File.Delete(fullPath);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        protected DateTime GetCurrentTime()
        {
            DateTime serverTime = DateTime.Now; // gives you current Time in server timeZone

            // Converts from the server's local zone; the target is a system time zone id, and the
            // lookup throws if the machine lacks it.
            DateTime result = TimeZoneInfo.ConvertTimeBySystemTimeZoneId
    (serverTime, TimeZoneInfo.Local.Id, "Pakistan Standard Time");

            return result;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is disposed only on explicit disposal, not during finalization.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
