// Replaces Rotativa (not served by the registries): renders an action of the same controller to PDF with
// Debian's wkhtmltopdf, which fetches the action's absolute URL from this site with the request's cookies.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;

namespace Rotativa
{
    public class ActionAsPdf : ActionResult
    {
        readonly string action;
        readonly RouteValueDictionary routeValues;

        public ActionAsPdf(string action, object routeValues)
        {
            this.action = action;
            this.routeValues = new RouteValueDictionary(routeValues);
        }

        public string FileName { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            var request = context.HttpContext.Request;
            var url = new UrlHelper(context.RequestContext).Action(action, null, routeValues, request.Url.Scheme, null);
            var args = new StringBuilder("--quiet");
            // The session cookie stays behind: the session is locked by this request, so wkhtmltopdf's request would wait for it.
            var session = ((SessionStateSection)WebConfigurationManager.GetSection("system.web/sessionState")).CookieName;
            foreach (string name in request.Cookies)
                if (name != session) args.Append(" --cookie ").Append(Quote(name)).Append(' ').Append(Quote(request.Cookies[name].Value));
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            args.Append(' ').Append(Quote(url)).Append(' ').Append(Quote(pdf));
            try
            {
                var start = new ProcessStartInfo("wkhtmltopdf", args.ToString()) { UseShellExecute = false };
                using (var process = Process.Start(start))
                {
                    if (!process.WaitForExit(50000)) { process.Kill(); throw new TimeoutException("wkhtmltopdf did not finish: " + url); }
                    if (!File.Exists(pdf) || new FileInfo(pdf).Length == 0)
                        throw new InvalidOperationException("wkhtmltopdf exited with " + process.ExitCode + " for " + url);
                }
                var response = context.HttpContext.Response;
                response.ContentType = "application/pdf";
                if (!string.IsNullOrEmpty(FileName))
                    response.AddHeader("Content-Disposition", "attachment; filename=" + Path.GetFileName(FileName));
                response.BinaryWrite(File.ReadAllBytes(pdf));
            }
            finally { File.Delete(pdf); }
        }

        static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
