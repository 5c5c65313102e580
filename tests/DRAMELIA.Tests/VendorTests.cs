/*
 * Integration tests drive the site through Browser sessions and check the outcome directly in the
 * database through Site helpers. The helpers insert packages, VendorPackages rows, users and ads,
 * then count rows and notifications with raw SQL. The tests cover listing ads and publishing them
 * against a package's AdLeft counter, employees acting for the vendor who created them, package
 * requests and status changes, invoices and the PDF export, and chat messages delivered through a
 * poll endpoint. Titles and names come from Site.Unique, so row counts by title or name match only
 * rows the current test made.
 */
using System.Text.Json;
using Xunit;

namespace DRAMELIA.Tests
{
    public class VendorTests
    {
        const string Text = "An ad description of twenty characters or more";

        // A new package and the owner's VendorPackages row of it (status 1 = approved); returns the row's Id.
        static int Package(string owner, int status = 1, int? adLeft = null, string assignBy = null, int price = 100, string name = "pack")
        {
            // The Packages row is active and shown to all, so the vendor row below points at a
            // usable package.
            var pack = Site.Insert("Packages", new { Name = name, Price = price, IsActive = true, IsLimited = false, AdLimit = false, ShowToAll = true, CreatedAt = DateTime.Now });
            // A null adLeft leaves AdLeft unset. TotalBill copies price, which the invoice test
            // reads back as 4321.
            return (int)Site.Insert("VendorPackages", new { UserId = owner, PackageId = (int)pack, Status = status, IsPaid = true, AdLeft = adLeft, AssignBy = assignBy, TotalBill = price });
        }

        /// <summary>
        /// The tests sign in type 1 users as vendors, pass type 0 users as AssignBy, and create
        /// type 4 users with createdBy set so they act for that vendor.
        /// </summary>
        static (string Name, string Id) User(int type, string createdBy = null)
        {
            var name = Site.Unique("user");
            return (name, Site.AddUser(name, type, createdBy: createdBy));
        }

        /// <summary>
        /// Inserts the ad directly, bypassing the form; invoice is the VendorPackages Id the ad
        /// counts against.
        /// </summary>
        static int Ad(string owner, int? invoice = null, bool active = true, string title = "ad") =>
            (int)Site.Insert("Ads", new { Title = title, UserId = owner, InvoiceId = invoice, IsActive = active, AdCategory = 0, CreatedAt = DateTime.Now });

        /// <summary>
        /// Callers pass the table plus a WHERE clause, which is appended after "SELECT count(*)
        /// FROM"; count(*) comes back as a long, hence the cast.
        /// </summary>
        static long Count(string sql, params object[] args) => (long)Site.Scalar("SELECT count(*) FROM " + sql, args);

        /// <summary>
        /// Counts Type 0 notifications for one user, kind and url. The tests expect kind 7 for a
        /// published ad, kind 2 for a package request, and the per-action kinds in the theory.
        /// </summary>
        static long Notified(string user, int kind, string url) =>
            Count("\"dbo\".\"Notifications\" WHERE \"User\" = @p0 AND \"Notification\" = @p1 AND \"Url\" = @p2 AND \"Type\" = 0", user, kind, url);

        /// <summary>
        /// Without since, the answer carries "last" as a cursor; passing that cursor returns only
        /// the messages posted after it.
        /// </summary>
        static JsonElement Poll(Browser b, long? since = null) =>
            JsonDocument.Parse(b.Get("/signalr/poll" + (since == null ? "" : "?since=" + since))).RootElement;

        // Publishes an ad through the form; returns the answer.
        static string Publish(Browser b, string title, string description = Text) =>
            b.PostFile("/AdManagement/Create", b.Get("/AdManagement/Create"), "pic.png", ("Title", title), ("Description", description));

        /// <summary>
        /// Vendors see their own active ads only; user types 0, 2 and 3 are sent to the shop
        /// instead.
        /// </summary>
        [Fact]
        public void AdIndexListsOwnActiveAdsAndSendsOthersToTheShop()
        {
            var v = User(1);
            Package(v.Id);
            string on = Site.Unique("ad"), off = Site.Unique("ad");
            Ad(v.Id, title: on);
            Ad(v.Id, active: false, title: off);
            var page = Site.SignIn(v.Name).Get("/AdManagement");
            Assert.Contains(on, page);
            Assert.DoesNotContain(off, page);
            foreach (var type in new[] { 0, 2, 3 })
            {
                var b = Site.SignIn(Site.AddUserName(type));
                b.Get("/AdManagement/Index");
                Assert.Equal("/Home/Shop", b.Location);
            }
        }

        /// <summary>
        /// The vendor has two approved packages, each with AdLeft 2, so publishing must spend
        /// exactly one ad from one of them.
        /// </summary>
        [Fact]
        public void CreateAdPublishesItAgainstTheApprovedPackage()
        {
            var v = User(1);
            var pkg = Package(v.Id, adLeft: 2);
            var second = Package(v.Id, adLeft: 2);
            var title = Site.Unique("ad");
            var b = Site.SignIn(v.Name);
            Publish(b, title);
            Assert.Equal("/AdManagement", b.Location);
            Assert.Equal(1L, Count("\"dbo\".\"Ads\" WHERE \"Title\" = @p0", title));
            var invoice = (int)Site.Scalar("SELECT \"InvoiceId\" FROM \"dbo\".\"Ads\" WHERE \"Title\" = @p0", title);
            // The code does not say which package gets chosen, so the pair is ordered with the
            // used one first. If invoice == pkg, the ids are (pkg, second) and AdLeft must read
            // (1, 2); otherwise they are (second, pkg).
            Assert.Equal(new[] { 1, 2 }, new[] { invoice, invoice == pkg ? second : pkg }.Select(id => (int)Site.Col("VendorPackages", "AdLeft", id)));
            var thumb = (string)Site.Scalar("SELECT \"Thumbnail\" FROM \"dbo\".\"Ads\" WHERE \"Title\" = @p0 AND \"UserId\" = @p1 AND \"InvoiceId\" = @p2 AND \"IsActive\"", title, v.Id, invoice);
            // The upload is stored under /img/Ads as "pic" followed by nine digits and ".png".
            Assert.Matches("^/img/Ads/pic[0-9]{9}\\.png$", thumb);
            // The stored file must be served by the site, not just recorded.
            b.Get(thumb);
            Assert.Equal(System.Net.HttpStatusCode.OK, b.Last.StatusCode);
            Assert.Equal(1L, Notified(v.Id, 7, "/Admin/Ads?status=true"));
            var page = b.Get("/AdManagement");
            // The confirmation message appears on the list page the vendor is redirected to.
            Assert.Contains("Your ad has been published", page);
            Assert.Contains(title, page);
        }

        [Fact]
        public void NoAdWithoutAnApprovedPackageWithAdsLeft()
        {
            // This user has no package at all: Create redirects back to /AdManagement, which in
            // turn redirects to /Home/MyAccount.
            var none = Site.SignIn(User(1).Name);
            none.Get("/AdManagement/Create");
            Assert.Equal("/AdManagement", none.Location);
            none.Get("/AdManagement");
            Assert.Equal("/Home/MyAccount", none.Location);

            var pending = User(1);
            var pkg = Package(pending.Id);
            var title = Site.Unique("ad");
            var p = Site.SignIn(pending.Name);
            var form = p.Get("/AdManagement/Create");
            // The form was fetched while the package was approved; setting Status to 0 before
            // posting proves the POST itself checks the package, not only the GET.
            Site.Scalar("UPDATE \"dbo\".\"VendorPackages\" SET \"Status\" = 0 WHERE \"Id\" = @p0", pkg);
            p.PostFile("/AdManagement/Create", form, "pic.png", ("Title", title), ("Description", Text));
            Assert.Equal("/AdManagement", p.Location);
            Assert.Equal(0L, Count("\"dbo\".\"Ads\" WHERE \"Title\" = @p0", title));

            var used = User(1);
            // Approved, but with AdLeft 0, so no ads remain.
            Package(used.Id, adLeft: 0);
            var b = Site.SignIn(used.Name);
            b.Get("/AdManagement/Create");
            Assert.Equal("/AdManagement", b.Location);
            Assert.Contains("You cannot upload more ads", b.Get("/AdManagement"));
            // The GET was refused, so the post uses the login page's HTML as its form source; it
            // must still be rejected, with no ad and no notification.
            b.PostFile("/AdManagement/Create", b.Get("/Account/Login"), "pic.png", ("Title", title), ("Description", Text));
            Assert.Contains("You cannot upload more ads", b.Get("/AdManagement"));
            Assert.Equal(0L, Count("\"dbo\".\"Ads\" WHERE \"Title\" = @p0", title));
            Assert.Equal(0L, Notified(used.Id, 7, "/Admin/Ads?status=true"));

            // An approved package with AdLeft left unset; only the short description blocks this
            // ad.
            var shortText = User(1);
            Package(shortText.Id);
            var page = Publish(Site.SignIn(shortText.Name), title, "too short");
            Assert.Contains("The Description must be atleast 20 characters.", page);
            Assert.Equal(0L, Count("\"dbo\".\"Ads\" WHERE \"Title\" = @p0", title));
        }

        /// <summary>
        /// An employee sees the vendor's ads and publishes into the vendor's package. The ad is
        /// stored under the vendor's UserId, while the notification goes to the employee.
        /// </summary>
        [Fact]
        public void EmployeeActsForTheVendorWhoCreatedThem()
        {
            var v = User(1);
            var e = User(4, v.Id);
            var pkg = Package(v.Id, adLeft: 1);
            var vendorAd = Site.Unique("ad");
            Ad(v.Id, title: vendorAd);
            Assert.Contains(vendorAd, Site.SignIn(e.Name).Get("/AdManagement"));
            var title = Site.Unique("ad");
            var b = Site.SignIn(e.Name);
            Publish(b, title);
            Assert.Equal(1L, Count("\"dbo\".\"Ads\" WHERE \"Title\" = @p0 AND \"UserId\" = @p1 AND \"InvoiceId\" = @p2", title, v.Id, pkg));
            // AdLeft drops from 1 to 0 with this single ad.
            Assert.Equal(0, Site.Col("VendorPackages", "AdLeft", pkg));
            Assert.Equal(1L, Notified(e.Id, 7, "/Admin/Ads?status=true"));
            // A second attempt with no ads left redirects to /AdManagement and leaves the count at
            // 1.
            b.PostFile("/AdManagement/Create", b.Get("/Account/Login"), "pic.png", ("Title", Site.Unique("ad")), ("Description", Text));
            Assert.Equal("/AdManagement", b.Location);
            Assert.Equal(1L, Count("\"dbo\".\"Ads\" WHERE \"UserId\" = @p0 AND \"InvoiceId\" = @p1", v.Id, pkg));
            Assert.Equal(0, Site.Col("VendorPackages", "AdLeft", pkg));
            // The employee can request a freeze on the vendor's package; 7 is the freeze-request
            // status listed under status=freeze_request.
            b.Press($"/PackageInvoice/FreezePackage/{pkg}", "/PackageInvoice/Index?status=approved");
            Assert.Equal(7, Site.Col("VendorPackages", "Status", pkg));
            Assert.Contains($"<td>{pkg}</td>", b.Get("/PackageInvoice/Index?status=freeze_request"));
            var pack = (int)Site.Insert("Packages", new { Name = "p", Price = 5, IsActive = true, IsLimited = false, AdLimit = false, ShowToAll = true, CreatedAt = DateTime.Now });
            // A package requested by the employee is recorded under the vendor's UserId.
            b.Press($"/PackageInvoice/Add/{pack}", "/Package");
            Assert.Equal(1L, Count("\"dbo\".\"VendorPackages\" WHERE \"PackageId\" = @p0 AND \"UserId\" = @p1", pack, v.Id));
        }

        /// <summary>
        /// An anonymous visitor sees active packages even when ShowToAll is false; inactive ones
        /// are hidden.
        /// </summary>
        [Fact]
        public void PackageIndexListsActivePackagesWithTheirRequestLink()
        {
            string name = Site.Unique("pack"), blocked = Site.Unique("blocked");
            var id = Site.Insert("Packages", new { Name = name, Price = 777, IsActive = true, IsLimited = false, AdLimit = false, ShowToAll = false, CreatedAt = DateTime.Now });
            Site.Insert("Packages", new { Name = blocked, Price = 778, IsActive = false, IsLimited = false, AdLimit = false, ShowToAll = false, CreatedAt = DateTime.Now });
            var page = new Browser().Get("/Package");
            Assert.Contains(name, page);
            Assert.DoesNotContain(blocked, page);
            Assert.Contains($"action=\"/PackageInvoice/Add/{id}\"", page);
        }

        /// <summary>
        /// Requesting a package creates an unpaid row with Status 0 and notifies admins with kind
        /// 2.
        /// </summary>
        [Fact]
        public void AddRequestsAPackageAndNotifiesAdmins()
        {
            var v = User(1);
            var name = Site.Unique("pack");
            var pack = (int)Site.Insert("Packages", new { Name = name, Price = 321, IsActive = true, IsLimited = false, AdLimit = false, ShowToAll = true, CreatedAt = DateTime.Now });
            var b = Site.SignIn(v.Name);
            Assert.Contains("You have no package yet", b.Get("/PackageInvoice/Index?status=pending"));
            // The price=1 query value does not change the bill: the row must carry the package's
            // price of 321.
            b.Post($"/PackageInvoice/Add/{pack}?price=1", b.Get("/Package"));
            Assert.Equal("/Package", b.Location);
            Assert.Equal(1L, Count("\"dbo\".\"VendorPackages\" WHERE \"PackageId\" = @p0 AND \"UserId\" = @p1 AND \"TotalBill\" = 321 AND \"Status\" = 0 AND NOT \"IsPaid\"", pack, v.Id));
            Assert.Equal(1L, Notified(v.Id, 2, "/Admin/VendorPackages?status=0"));
            // The confirmation is still found on the pending list after an intermediate /Package
            // visit.
            b.Get("/Package");
            var page = b.Get("/PackageInvoice/Index?status=pending");
            Assert.Contains("Your package request has been sent", page);
            Assert.Contains(name, page);
            Assert.DoesNotContain(name, b.Get("/PackageInvoice/Index?status=approved"));
        }

        /// <summary>
        /// Each row gives the action, the starting status, the expected status, the notification
        /// kind and the message. For example, FreezePackage moves status 1 to 7 and notifies kind 4
        /// with url status=7.
        /// </summary>
        [Theory]
        [InlineData("DeactivatePackage", 1, 4, 6, "deactivation request has been sent")]
        [InlineData("FreezePackage", 1, 7, 4, "freeze request has been sent")]
        [InlineData("CancelFreezePackage", 7, 1, 10, "freeze request has been cancelled")]
        [InlineData("ActivatePackage", 5, 6, 5, "activation request has been sent")]
        [InlineData("CancelActivatePackage", 6, 5, 10, "activation request has been cancelled")]
        [InlineData("ExpirePackage", 1, 2, 10, "package has been cancelled")]
        public void PackageRequestChangesTheStatusAndNotifiesAdmins(string action, int from, int to, int kind, string message)
        {
            var v = User(1);
            var pkg = Package(v.Id, from);
            var ad = Ad(v.Id, pkg);
            var b = Site.SignIn(v.Name);
            // A plain GET must not change the status; only the pressed form does.
            b.Get($"/PackageInvoice/{action}/{pkg}");
            Assert.Equal(from, Site.Col("VendorPackages", "Status", pkg));
            b.Press($"/PackageInvoice/{action}/{pkg}", $"/PackageInvoice/Index?status={from}");
            Assert.Equal("/Package", b.Location);
            Assert.Equal(to, Site.Col("VendorPackages", "Status", pkg));
            // Only DeactivatePackage sets the package's ad inactive; every other action leaves it
            // active.
            Assert.Equal(action != "DeactivatePackage", Site.Scalar("SELECT \"IsActive\" FROM \"dbo\".\"Ads\" WHERE \"Id\" = @p0", ad));
            Assert.Equal(1L, Notified(v.Id, kind, "/Admin/VendorPackages?status=" + to));
            var page = b.Get($"/PackageInvoice/Index?status={to}");
            Assert.Contains(message, page);
            // After the change, the row is listed under its new status.
            Assert.Contains($"<td>{pkg}</td>", page);
        }

        /// <summary>
        /// Requests on another vendor's package return 404, and a second activation is refused
        /// while one is pending.
        /// </summary>
        [Fact]
        public void PackageRequestsNeedTheOwnerAndOneActivationAtATime()
        {
            var v = User(1);
            var other = Package(User(1).Id);
            var b = Site.SignIn(v.Name);
            b.Post($"/PackageInvoice/FreezePackage/{other}", b.Get("/Package"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, b.Last.StatusCode);
            Assert.Equal(1, Site.Col("VendorPackages", "Status", other));

            // Status 6 is the state ActivatePackage produces in the theory, so this row counts as
            // a pending activation.
            Package(v.Id, 6);
            var frozen = Package(v.Id, 5);
            b.Press($"/PackageInvoice/ActivatePackage/{frozen}", "/PackageInvoice/Index?status=freeze");
            Assert.Equal("/Package", b.Location);
            // The frozen package stays at 5, and no notification of any kind is written for the
            // vendor.
            Assert.Equal(5, Site.Col("VendorPackages", "Status", frozen));
            Assert.Equal(0L, Count("\"dbo\".\"Notifications\" WHERE \"User\" = @p0", v.Id));
            Assert.Contains("You already have an activation request pending", b.Get("/PackageInvoice/Index?status=freeze"));
        }

        /// <summary>
        /// The invoice shows the row whose Id was asked for, not the other approved package, with
        /// AssignBy shown as the admin's name.
        /// </summary>
        [Fact]
        public void InvoiceShowsTheApprovedPackageAskedFor()
        {
            var admin = User(0);
            var v = User(1);
            var name = Site.Unique("pack");
            Package(v.Id, assignBy: admin.Id, price: 1234);
            var pkg = Package(v.Id, assignBy: admin.Id, price: 4321, name: name);
            var nobody = new Browser();
            nobody.Get($"/PackageInvoice/Invoice/{pkg}");
            // An anonymous visitor is sent to the login page.
            Assert.Equal("/Account/Login", nobody.Location);
            var page = Site.SignIn(v.Name).Get($"/PackageInvoice/Invoice/{pkg}");
            Assert.Contains($"Invoice {pkg}", page);
            Assert.Contains(name, page);
            Assert.Contains("<td id=\"TotalBill\">4321</td>", page);
            Assert.Contains($"<td id=\"AssignBy\">{admin.Name}</td>", page);
        }

        /// <summary>
        /// Without an assigned package the export redirects to the approved list; with one it
        /// returns Report.pdf.
        /// </summary>
        [Fact]
        public void ExportReportIsThePdfOfTheInvoice()
        {
            var v = User(1);
            var b = Site.SignIn(v.Name);
            b.Get("/PackageInvoice/ExportReport");
            Assert.Equal("/PackageInvoice?status=2", b.Location);
            // Package defaults to status 1 with an AssignBy admin, which is enough for the export
            // to produce the PDF.
            Package(v.Id, assignBy: User(0).Id);
            var pdf = b.Get("/PackageInvoice/ExportReport");
            Assert.Equal("application/pdf", b.Last.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("filename=Report.pdf", b.Last.Content.Headers.GetValues("Content-Disposition").First());
        }

        /// <summary>
        /// A chat message reaches only its addressed receiver, through the poll endpoint.
        /// </summary>
        [Fact]
        public void ChatHubSendMessageReachesAnotherPage()
        {
            var (sender, writer) = Site.SignedIn(1);
            var (receiver, reader) = Site.SignedIn(2);
            var stranger = Site.SignedIn(2).B;
            // This cursor makes the later poll return only messages sent during this test.
            var last = Poll(reader).GetProperty("last").GetInt64();
            var text = Site.Unique("hello");
            var args = ("args", $"[\"a\",\"{receiver}\",\"{text}\",\"10:00\"]");
            var nobody = new Browser();
            // Sending without signing in is refused with 401.
            nobody.Post("/signalr/send", null, ("hub", "chatHub"), ("method", "SendMessage"), args);
            Assert.Equal(401, (int)nobody.Last.StatusCode);
            var sent = writer.Post("/signalr/send", null, ("hub", "chatHub"), ("method", "SendMessage"), args);
            Assert.Equal("{\"result\":null}", sent);
            // Exactly one message must arrive after the cursor.
            var m = Poll(reader, last).GetProperty("messages").EnumerateArray().Single();
            Assert.Equal("chatHub onNewMessage", m.GetProperty("hub").GetString() + " " + m.GetProperty("method").GetString());
            Assert.Equal($"[\"{sender}\",\"{receiver}\",\"{text}\",\"10:00\"]", m.GetProperty("args").GetRawText());
            // Another signed-in user of the same type must not receive it.
            Assert.DoesNotContain(text, stranger.Get("/signalr/poll?since=" + last));
        }
    }
}
