// Replaces System.Web.Optimization (Microsoft.AspNet.Web.Optimization, not served by the registries): bundles are
// lists of file patterns, rendered as one <script> or <link> tag per existing file; nothing is combined or minified.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        readonly List<string> patterns = new List<string>();

        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; }

        public Bundle Include(params string[] virtualPaths)
        {
            patterns.AddRange(virtualPaths);
            return this;
        }

        // Application-relative paths ("~/...") of the existing files the patterns match, in pattern order.
        internal IEnumerable<string> Files() =>
            patterns.SelectMany(p =>
            {
                var slash = p.LastIndexOf('/');
                var dir = p.Substring(0, slash);
                return Match(HostingEnvironment.MapPath(dir), p.Substring(slash + 1)).Select(f => dir + "/" + f);
            }).Distinct(StringComparer.OrdinalIgnoreCase);

        // File names in physicalDir matching a pattern where {version} stands for a version number and * for anything.
        internal static IEnumerable<string> Match(string physicalDir, string pattern)
        {
            if (physicalDir == null || !Directory.Exists(physicalDir)) return new string[0];
            var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\{version}", @"\d+(\.\d+)*").Replace(@"\*", ".*") + "$",
                RegexOptions.IgnoreCase);
            return Directory.GetFiles(physicalDir).Select(System.IO.Path.GetFileName)
                .Where(f => regex.IsMatch(f))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection
    {
        readonly Dictionary<string, Bundle> bundles = new Dictionary<string, Bundle>(StringComparer.OrdinalIgnoreCase);

        public void Add(Bundle bundle) { bundles[bundle.Path] = bundle; }

        public Bundle GetBundleFor(string bundleVirtualPath) =>
            bundles.TryGetValue(bundleVirtualPath, out var bundle) ? bundle : null;
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        // One tag per file of each named bundle; a path that is no bundle gives one tag for itself.
        internal static IHtmlString Render(string tagFormat, string[] paths) =>
            new HtmlString(string.Join("\n", paths.SelectMany(p => Bundles.GetBundleFor(p)?.Files() ?? new[] { p })
                .Select(f => string.Format(tagFormat, HttpUtility.HtmlAttributeEncode(f.StartsWith("~") ? VirtualPathUtility.ToAbsolute(f) : f)))));
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths) => BundleTable.Render("<script src=\"{0}\"></script>", paths);
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths) => BundleTable.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
    }
}
