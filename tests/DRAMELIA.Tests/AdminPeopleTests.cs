/*
 * Drives the admin area's people pages end to end through a Browser, seeding rows with Site and
 * checking both the rendered HTML and the database columns each action changes. Vendors, staff and
 * customers get create, list, deactivate and reactivate tests, and a staff account without
 * VendorManagement is shown to be refused. Own profile, password change, notifications and package
 * requests follow. The static helpers at the top write or read AspNetUsers columns directly, build
 * a chat so a deactivation can be shown to delete it, and supply a full registration form.
 * Redirects are read from b.Location, and one-shot messages are checked by loading the redirect
 * target.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace DRAMELIA.Tests
{
    // Admin area, people: vendors, staff, customers, own account, notifications, package requests.
    public class AdminPeopleTests
    {
        /// <summary>
        /// Route prefix of the admin controller; every action path in this class is appended to it,
        /// e.g. A + "EditVender/" + id.
        /// </summary>
        const string A = "/Admin/Admin/";

        static void Set(string userId, string col, object value) =>
            Site.Scalar($"UPDATE \"dbo\".\"AspNetUsers\" SET \"{col}\" = @p1 WHERE \"Id\" = @p0", userId, value);

        // A chat between two users with one message; returns the chat's Id.
        static object Chat(string u1, string u2)
        {
            // Site.Insert yields the new chat's Id, which the message row needs as its ChatId, so
            // the chat row has to be inserted first.
            var c = Site.Insert("Chats", new { User1 = u1, User2 = u2, CreatedAt = DateTime.Now });
            Site.Insert("Messages", new { ChatId = c, SenderId = u1, ReceiverId = u2, CreatedAt = DateTime.Now, Message = "hi" });
            return c;
        }

        /// <summary>
        /// A deactivation must remove both the chat row and its messages. The count is compared
        /// with 0L because count(*) comes back as a 64-bit value, and a boxed int 0 would not equal
        /// it.
        /// </summary>
        static void AssertChatGone(object chat)
        {
            Assert.Null(Site.Col("Chats", "Id", chat));
            Assert.Equal(0L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Messages\" WHERE \"ChatId\" = @p0", chat));
        }

        /// <summary>
        /// Looks a column up by UserName rather than Id, because accounts made through a form are
        /// known only by the name the test chose; the tests read a null Id as proof that no such
        /// account was created.
        /// </summary>
        static object UserCol(string userName, string col) =>
            Site.Scalar($"SELECT \"{col}\" FROM \"dbo\".\"AspNetUsers\" WHERE \"UserName\" = @p0", userName);

        /// <summary>
        /// Registration fields shared by the create forms. The email is built from the name, so
        /// each Site.Unique name gives a distinct email, and the 27-character address clears the 20
        /// to 100 character rule that EditProfile enforces.
        /// </summary>
        static (string, string)[] Person(string name, string password = "Secret1!") => new[] { ("Username", name),
            ("Email", name + "@x.example"), ("DisplayName", "Shown " + name), ("Address", "12345678901234567890 street"),
            ("Phone", "0123456789"), ("Password", password) };

        [Fact]
        public void CreateVenderMakesVendorWithPicture()
        {
            // Site.SignedIn returns the signed-in account's Id with its browser; that Id is what
            // CreatedBy must hold afterwards.
            var (admin, b) = Site.SignedIn(0);
            var form = b.Get(A + "CreateVender");
            // The picture can only travel in a multipart form, so the form must declare that
            // encoding before PostFile can upload it.
            Assert.Contains("enctype=\"multipart/form-data\"", form);
            var name = Site.Unique("ven");
            b.PostFile(A + "CreateVender", form, "pic.png", Person(name));
            // The redirect spells the flag "True", the way a .NET bool prints, so the exact string
            // is asserted even though the test links use "true".
            Assert.Equal(A + "ViewVender?active=True", b.Location);
            Assert.Contains("Vendor created.", b.Get(b.Location));
            // The stored values pin the new vendor's defaults: login type 1, level 0, active, and
            // the creating admin's Id.
            Assert.Equal(1, UserCol(name, "LoginType"));
            Assert.Equal(0, UserCol(name, "Level"));
            Assert.Equal(true, UserCol(name, "IsActive"));
            Assert.Equal(admin, UserCol(name, "CreatedBy"));
            var img = (string)UserCol(name, "ImageUrl");
            // The saved path keeps the uploaded file's base name "pic" as a prefix under
            // /img/User. Fetching it with a 200 shows the file really exists where the path
            // points.
            Assert.StartsWith("/img/User/pic", img);
            b.Get(img);
            Assert.Equal(200, (int)b.Last.StatusCode);
        }

        [Fact]
        public void VendorJobsNeedTheVendorRight()
        {
            // This account does not have VendorManagement until the Set call further down, and the
            // first half of the test relies on that.
            var (staff, b) = Site.SignedIn(3);
            // The login page is fetched only so its form token can go with the posts below.
            var token = b.Get("/Account/Login");
            // An active level-0 vendor, so any change made by a refused request would show up in
            // the columns checked later.
            var v = Site.AddUser(Site.Unique("ven"), 1, createdBy: staff);
            var name = Site.Unique("ven");
            // Without the right, each vendor action redirects to "/" and leaves no trace: no user
            // is created, and the vendor's level and active flag stay as they were.
            b.Post(A + "CreateVender", token, Person(name));
            Assert.Equal("/", b.Location);
            Assert.Null(UserCol(name, "Id"));
            foreach (var action in new[] { "EditVender/", "DecreaseLevelVender/", "ExpireVender/" })
            {
                b.Post(A + action + v, token);
                Assert.Equal("/", b.Location);
            }
            // A browser with no cookies is sent to the login page instead, a different refusal
            // from the "/" given to a signed-in account that lacks the right.
            var nobody = new Browser();
            nobody.Post(A + "ExpireVender/" + v, nobody.Get("/Account/Login"));
            Assert.Equal("/Account/Login", nobody.Location);
            Assert.Equal(0, Site.Col("AspNetUsers", "Level", v));
            Assert.Equal(true, Site.Col("AspNetUsers", "IsActive", v));
            // The flag is granted in the database under the live session, and the test expects
            // EditVender to pass at once without a new sign-in, raising the level from 0 to 1.
            Set(staff, "VendorManagement", true);
            b.Press(A + "EditVender/" + v, A + "ViewVender?active=true");
            Assert.Equal(1, Site.Col("AspNetUsers", "Level", v));
        }

        [Fact]
        public void CreateVenderShowsValidatorRefusals()
        {
            var (_, b) = Site.SignedIn(0);
            var taken = Site.AddUserName(2);
            var form = b.Get(A + "CreateVender");
            var name = Site.Unique("ven");
            // "secret1" has neither an uppercase letter nor a symbol, so both password rules are
            // reported on the re-rendered form; quotes in the messages come out HTML-encoded as
            // &#39;.
            var page = b.Post(A + "CreateVender", form, Person(name, "secret1"));
            Assert.Contains("Passwords must have at least one non letter or digit character.", page);
            Assert.Contains("Passwords must have at least one uppercase (&#39;A&#39;-&#39;Z&#39;).", page);
            page = b.Post(A + "CreateVender", form, ("Username", taken), ("Email", taken + "@test.example"), ("Password", "Secret1!"));
            Assert.Contains($"Name {taken} is already taken.", page);
            Assert.Contains($"Email &#39;{taken}@test.example&#39; is already taken.", page);
            Assert.Null(UserCol(name, "Id"));
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"AspNetUsers\" WHERE \"UserName\" = @p0", taken));
        }

        [Fact]
        public void ViewVenderListsMyVendorsByActivity()
        {
            var me = Site.Unique("admin");
            var admin = Site.AddUser(me, 0);
            var b = Site.SignIn(me);
            // An active and an inactive vendor created by this admin, plus an active one made with
            // no creator given. The lists must therefore filter both by creator and by the active
            // flag.
            string on = Site.AddUserName(1, createdBy: admin), off = Site.AddUserName(1, false, admin), other = Site.AddUserName(1);
            var page = b.Get(A + "ViewVender?active=true");
            // The heading carries the signed-in admin's display name, which shows the page was
            // rendered for this account.
            Assert.Contains($"Name {me} Admin", page);
            Assert.Contains(on, page);
            Assert.DoesNotContain(off, page);
            Assert.DoesNotContain(other, page);
            page = b.Get(A + "ViewVender?active=false");
            Assert.Contains(off, page);
            Assert.DoesNotContain(on, page);
        }

        [Fact]
        public void EditVenderRaisesToStarWithOneShotMessage()
        {
            var (admin, b) = Site.SignedIn(0);
            var v = Site.AddUser(Site.Unique("ven"), 1, createdBy: admin);
            // Press is given the list page the button sits on, along with the action; the vendor's
            // level goes from 0 to 1.
            b.Press(A + "EditVender/" + v, A + "ViewVender?active=true");
            Assert.Equal(A + "ViewVender?active=True", b.Location);
            Assert.Equal(1, Site.Col("AspNetUsers", "Level", v));
            var list = b.Location;
            Assert.Contains("Vendor raised to star.", b.Get(list));
            // The confirmation appears on the first load after the redirect and is gone on the
            // second, so it lasts for exactly one read.
            Assert.DoesNotContain("Vendor raised to star.", b.Get(list));
        }

        [Fact]
        public void DecreaseLevelVenderSetsOrdinary()
        {
            var (admin, b) = Site.SignedIn(0);
            var v = Site.AddUser(Site.Unique("ven"), 1, createdBy: admin);
            // The vendor starts at level 1 so that the drop back to 0 can be observed.
            Set(v, "Level", 1);
            b.Press(A + "DecreaseLevelVender/" + v, A + "ViewVender?active=true");
            Assert.Equal(A + "ViewVender?active=True", b.Location);
            Assert.Equal(0, Site.Col("AspNetUsers", "Level", v));
            Assert.Contains("Vendor set back to ordinary.", b.Get(b.Location));
        }

        [Fact]
        public void ExpireVenderDeactivatesVendorOffersAdsPackagesAndRemovesChats()
        {
            var (admin, b) = Site.SignedIn(0);
            var v = Site.AddUser(Site.Unique("ven"), 1, createdBy: admin);
            var sub = Site.Insert("OfferSubCategories", new { Name = "s", IsActive = true, CreatedAt = DateTime.Now });
            var cat = Site.Insert("OfferCategories", new { Name = "c", SubCategoryId = sub, IsActive = true, CreatedAt = DateTime.Now });
            // The offer needs a category, which needs a subcategory, so the three rows are
            // inserted in that order to satisfy their links.
            var offer = Site.Insert("Offers", new { Name = "o", SalePrice = 1, UnitPrice = 2, IsActive = true, IsVerified = true,
                CategoryId = cat, item = 1, ItemLeft = 1, UserId = v, CreatedAt = DateTime.Now });
            var ad = Site.Insert("Ads", new { Title = "a", AdCategory = 0, IsActive = true, UserId = v, CreatedAt = DateTime.Now });
            var pkg = Site.Insert("Packages", new { Name = "p", Price = 1, IsActive = true, IsLimited = false, AdLimit = false,
                ShowToAll = true, CreatedAt = DateTime.Now });
            // The vendor's package starts at status 1; expiring the vendor must move it to 2,
            // alongside turning off the offer and the ad.
            var vp = Site.Insert("VendorPackages", new { IsPaid = true, Status = 1, UserId = v, PackageId = pkg });
            // Here the vendor is the chat's second user, while in the staff test the expired user
            // is the first, so removal is shown to match either side.
            var chat = Chat(Site.AddUser(Site.Unique("cus"), 2), v);
            b.Press(A + "ExpireVender/" + v, A + "ViewVender?active=true");
            Assert.Equal(A + "ViewVender?active=True", b.Location);
            Assert.Contains("Vendor deactivated.", b.Get(b.Location));
            Assert.Equal(false, Site.Col("AspNetUsers", "IsActive", v));
            Assert.Equal(false, Site.Col("Offers", "IsActive", offer));
            Assert.Equal(false, Site.Col("Ads", "IsActive", ad));
            Assert.Equal(2, Site.Col("VendorPackages", "Status", vp));
            AssertChatGone(chat);
        }

        [Fact]
        public void ReactivateVenderActivatesVendor()
        {
            var (admin, b) = Site.SignedIn(0);
            var v = Site.AddUser(Site.Unique("ven"), 1, false, admin);
            // A reactivated vendor is sent back to the inactive list it was pressed from, spelled
            // "active=False".
            b.Press(A + "ReactivateVender/" + v, A + "ViewVender?active=false");
            Assert.Equal(A + "ViewVender?active=False", b.Location);
            Assert.Equal(true, Site.Col("AspNetUsers", "IsActive", v));
            Assert.Contains("Vendor reactivated.", b.Get(b.Location));
        }

        [Fact]
        public void CreateStaffMakesStaffWithTickedSections()
        {
            var (admin, b) = Site.SignedIn(0);
            var form = b.Get(A + "CreateStaff");
            // A fresh form ticks no section, so every flag stays off unless it is chosen.
            Assert.DoesNotContain("checked", form);
            var name = Site.Unique("staff");
            // Two sections are ticked by posting "true" for their fields. Sections left out must
            // be stored false, as the AdManagement check shows.
            b.PostFile(A + "CreateStaff", form, "me.png", Person(name).Concat(new[] { ("BlogsManagement", "true"), ("CustomerManagement", "true") }).ToArray());
            Assert.Equal(A + "ViewStaff?active=True", b.Location);
            var page = b.Get(b.Location);
            Assert.Contains("Staff member created.", page);
            Assert.Contains(name, page);
            Assert.Equal(3, UserCol(name, "LoginType"));
            Assert.Equal(true, UserCol(name, "BlogsManagement"));
            Assert.Equal(true, UserCol(name, "CustomerManagement"));
            Assert.Equal(false, UserCol(name, "AdManagement"));
            Assert.Equal(admin, UserCol(name, "CreatedBy"));
            Assert.StartsWith("/img/User/me", (string)UserCol(name, "ImageUrl"));
        }

        [Fact]
        public void CreateStaffWithNoSectionIsRefused()
        {
            var (_, b) = Site.SignedIn(0);
            var name = Site.Unique("staff");
            var page = b.Post(A + "CreateStaff", b.Get(A + "CreateStaff"), Person(name));
            // With every section left unticked, the form is refused with this message and no
            // account is created.
            Assert.Contains("Atleast one field is required", page);
            Assert.Null(UserCol(name, "Id"));
        }

        [Fact]
        public void ViewStaffListsMyStaffByActivity()
        {
            var (admin, b) = Site.SignedIn(0);
            // Same three-way split as the vendor list: own active, own inactive, and one made by
            // no one in particular.
            string on = Site.AddUserName(3, createdBy: admin), off = Site.AddUserName(3, false, admin), other = Site.AddUserName(3);
            var page = b.Get(A + "ViewStaff?active=true");
            Assert.Contains(on, page);
            Assert.DoesNotContain(off, page);
            Assert.DoesNotContain(other, page);
            Assert.Contains(off, b.Get(A + "ViewStaff?active=false"));
        }

        [Fact]
        public void ExpireStaffDeactivatesAndRemovesChats()
        {
            var (admin, b) = Site.SignedIn(0);
            var s = Site.AddUser(Site.Unique("staff"), 3, createdBy: admin);
            // The staff member is the chat's first user here.
            var chat = Chat(s, admin);
            b.Press(A + "ExpireStaff/" + s, A + "ViewStaff?active=true");
            // Expiring staff redirects to the inactive list, where the member now appears.
            Assert.Equal(A + "ViewStaff?active=False", b.Location);
            Assert.Equal(false, Site.Col("AspNetUsers", "IsActive", s));
            AssertChatGone(chat);
            Assert.Contains("Staff member deactivated.", b.Get(b.Location));
        }

        [Fact]
        public void ReactivateStaffActivates()
        {
            var (admin, b) = Site.SignedIn(0);
            var s = Site.AddUser(Site.Unique("staff"), 3, false, admin);
            b.Press(A + "ReactivateStaff/" + s, A + "ViewStaff?active=false");
            // Staff reactivation redirects to the active list.
            Assert.Equal(A + "ViewStaff?active=True", b.Location);
            Assert.Equal(true, Site.Col("AspNetUsers", "IsActive", s));
            Assert.Contains("Staff member reactivated.", b.Get(b.Location));
        }

        [Fact]
        public void ViewCustomerListsAllCustomersByActivity()
        {
            var (_, b) = Site.SignedIn(0);
            // Customers are created without a creator and still appear, so this list filters only
            // by the active flag.
            string on = Site.AddUserName(2), off = Site.AddUserName(2, false);
            var page = b.Get(A + "ViewCustomer?active=true");
            Assert.Contains(on, page);
            Assert.DoesNotContain(off, page);
            page = b.Get(A + "ViewCustomer?active=false");
            Assert.Contains(off, page);
            Assert.DoesNotContain(on, page);
        }

        [Fact]
        public void BlockCustomerDeactivatesAndRemovesChats()
        {
            var (_, b) = Site.SignedIn(0);
            var c = Site.AddUser(Site.Unique("cus"), 2);
            var chat = Chat(Site.AddUser(Site.Unique("ven"), 1), c);
            b.Press(A + "BlockCustomer/" + c, A + "ViewCustomer?active=true");
            Assert.Equal(A + "ViewCustomer?active=False", b.Location);
            Assert.Equal(false, Site.Col("AspNetUsers", "IsActive", c));
            AssertChatGone(chat);
            Assert.Contains("Customer blocked.", b.Get(b.Location));
        }

        // A list page loaded with only the sign-in cookie (issue 28): each of its forms carries the one token the page made.
        [Fact]
        public void FirstRowButtonWorksOnPageLoadedWithOnlySignInCookie()
        {
            var (_, signedIn) = Site.SignedIn(0);
            Site.AddUser(Site.Unique("cus"), 2);
            Site.AddUser(Site.Unique("cus"), 2);
            var b = new Browser();
            // Only the sign-in cookie is copied into a fresh browser, so the list page is loaded
            // with no other cookie that a form token could pair with.
            b.Cookies.Add(signedIn.Cookies.GetCookies(new Uri(Site.Url))[".AspNet.ApplicationCookie"]);
            var page = b.Get(A + "ViewCustomer?active=true");
            // The first BlockCustomer form's id is taken from the page itself, and that same page
            // is posted back as the token source, so the first row's button is the one exercised.
            var first = Regex.Match(page, $"action=\"{A}BlockCustomer/([^\"]+)\"").Groups[1].Value;
            b.Post(A + "BlockCustomer/" + first, page);
            // The block goes through with the same redirect a normal session gets.
            Assert.Equal(A + "ViewCustomer?active=False", b.Location);
            Assert.Equal(false, Site.Col("AspNetUsers", "IsActive", first));
        }

        [Fact]
        public void ReactivateCustomerActivates()
        {
            var (_, b) = Site.SignedIn(0);
            var c = Site.AddUser(Site.Unique("cus"), 2, false);
            b.Press(A + "ReactivateCustomer/" + c, A + "ViewCustomer?active=false");
            Assert.Equal(A + "ViewCustomer?active=False", b.Location);
            Assert.Equal(true, Site.Col("AspNetUsers", "IsActive", c));
            Assert.Contains("Customer reactivated.", b.Get(b.Location));
        }

        [Fact]
        public void MyProfileShowsOwnAccount()
        {
            var (admin, b) = Site.SignedIn(0);
            // The address is written directly in the database, so the profile page must read it
            // from there for this account.
            Set(admin, "Address", "My own street 12345");
            var page = b.Get(A + "MyProfile");
            Assert.Contains("My own street 12345", page);
            Assert.Contains(Site.Col("AspNetUsers", "Email", admin).ToString(), page);
        }

        [Fact]
        public void EditProfileSavesFieldsAndPicture()
        {
            var (admin, b) = Site.SignedIn(0);
            var form = b.Get(A + "EditProfile");
            Assert.Contains(Site.Col("AspNetUsers", "Email", admin).ToString(), form);
            // A 5-character address is below the 20-character minimum, so the form is re-rendered
            // with that error and nothing is saved.
            var page = b.Post(A + "EditProfile", form, ("Address", "short"));
            Assert.Contains("The address should have 20 to 100 characters", page);
            // A file plus every field updates each column; the phone field is stored in
            // PhoneNumber.
            b.PostFile(A + "EditProfile", form, "face.png", ("DisplayName", "New Name"), ("Address", "A new street of 20 chars"),
                ("Email", "new@x.example"), ("Phone", "0987654321"));
            Assert.Equal(A + "MyProfile", b.Location);
            Assert.Equal("New Name", Site.Col("AspNetUsers", "DisplayName", admin));
            Assert.Equal("A new street of 20 chars", Site.Col("AspNetUsers", "Address", admin));
            Assert.Equal("new@x.example", Site.Col("AspNetUsers", "Email", admin));
            Assert.Equal("0987654321", Site.Col("AspNetUsers", "PhoneNumber", admin));
            Assert.StartsWith("/img/User/face", (string)Site.Col("AspNetUsers", "ImageUrl", admin));
            // A later post without a file keeps the stored picture rather than clearing it.
            b.Post(A + "EditProfile", form, ("DisplayName", "New Name"));
            Assert.StartsWith("/img/User/face", (string)Site.Col("AspNetUsers", "ImageUrl", admin));
        }

        [Fact]
        public void ChangePasswordChecksOldAndNewPassword()
        {
            // A separate account is made by name so it can be signed in again later. The test
            // expects AddUser's account to take "Secret1!" as its current password.
            var name = Site.Unique("admin");
            Site.AddUser(name, 0);
            var b = Site.SignIn(name);
            var form = b.Get(A + "ChangePassword");
            // A wrong old password is refused first; then a correct old password with an
            // all-lowercase new one hits the uppercase rule.
            Assert.Contains("Incorrect password.", b.Post(A + "ChangePassword", form, ("OldPassword", "Wrong1!"), ("NewPassword", "Better2@")));
            Assert.Contains("Passwords must have at least one uppercase", b.Post(A + "ChangePassword", form, ("OldPassword", "Secret1!"), ("NewPassword", "better2@")));
            b.Post(A + "ChangePassword", form, ("OldPassword", "Secret1!"), ("NewPassword", "Better2@"));
            // Success redirects to "/Admin/Admin", and the same session keeps working, as Index
            // answering 200 shows.
            Assert.Equal("/Admin/Admin", b.Location);
            b.Get(A + "Index");
            Assert.Equal(200, (int)b.Last.StatusCode);
            // A separate browser signing in with the new password reaches the admin home, which
            // shows the change was stored.
            var c = new Browser();
            c.Post("/Account/Login", c.Get("/Account/Login"), ("UserName", name), ("Password", "Better2@"));
            Assert.Equal("/Admin/Admin", c.Location);
        }

        [Fact]
        public void HomeIsAnEmptyPageForAnyone()
        {
            // No sign-in at all, yet Home answers 200 with its titled layout.
            var b = new Browser();
            var page = b.Get(A + "Home");
            Assert.Equal(200, (int)b.Last.StatusCode);
            Assert.Contains("<title>Home - Admin</title>", page);
        }

        /// <summary>
        /// Inserts an admin notification of kind 3 with the given URL; leaving readAt null makes it
        /// unread.
        /// </summary>
        static object Notify(string url, DateTime? readAt = null) =>
            Site.Insert("Notifications", new { Notification = 3, Type = 0, Url = url, ReadAt = readAt, CreatedAt = DateTime.Now });

        [Fact]
        public void PartialNotificationShowsUnreadOnly()
        {
            var (_, b) = Site.SignedIn(0);
            var unread = Notify("/Admin/PackageRequests");
            var read = Notify("/Admin/PackageRequests", DateTime.Now);
            var page = b.Get(A + "PartialNotification");
            // Only the unread row gets a link; the target URL is percent-encoded with lowercase
            // hex ("%2f"), and kind 3 is rendered with the custom-package text. Index carries the
            // same unread link.
            Assert.Contains($"ReadNotification?id={unread}&url=%2fAdmin%2fPackageRequests\">Vendor Requested For Custom Package", page);
            Assert.DoesNotContain($"ReadNotification?id={read}&", page);
            Assert.Contains($"ReadNotification?id={unread}&", b.Get(A + "Index"));
        }

        [Fact]
        public void ReadNotificationMarksReadAndFollowsLocalUrl()
        {
            // An anonymous browser is used: ReadNotification marks the row read and redirects
            // without any sign-in.
            var b = new Browser();
            var n = Notify("/Admin/PackageRequests");
            b.Get($"{A}ReadNotification?id={n}&url=%2fAdmin%2fPackageRequests");
            Assert.Equal("/Admin/PackageRequests", b.Location);
            Assert.NotNull(Site.Col("Notifications", "ReadAt", n));
            // An absolute URL to another host is not followed; the action falls back to the
            // inactive customer list.
            b.Get($"{A}ReadNotification?id={Notify("x")}&url=http%3a%2f%2fexample.com%2f");
            Assert.Equal(A + "ViewCustomer?active=False", b.Location);
        }

        [Fact]
        public void NotificationsIndexListsAll()
        {
            var (_, b) = Site.SignedIn(0);
            var read = Notify("/Admin/PackageRequests", DateTime.Now);
            // The full list shows read notifications too, unlike the partial.
            Assert.Contains($"ReadNotification?id={read}&", b.Get("/Admin/Notifications/Index"));
        }

        [Fact]
        public void PackageRequestsIndexListsRequests()
        {
            var (_, b) = Site.SignedIn(0);
            var vendor = Site.Unique("ven");
            var title = Site.Unique("req");
            // The page must show both the request's title and the requesting vendor's user name.
            Site.Insert("PackageRequests", new { Title = title, IsLimited = true, MaxOfferLimit = 7, AdLimit = false, Days = 30,
                UserId = Site.AddUser(vendor, 1), CreatedAt = DateTime.Now });
            var page = b.Get("/Admin/PackageRequests/Index");
            Assert.Contains(title, page);
            Assert.Contains(vendor, page);
        }

        [Fact]
        public void StaffSeesOnlyTheMenuOfTheirFlags()
        {
            var name = Site.Unique("staff");
            // A staff account with only BlogsManagement set. Its menu shows the blog link and
            // hides the vendor, vendor package and request links, and opening the vendor page
            // directly redirects to "/".
            Set(Site.AddUser(name, 3), "BlogsManagement", true);
            var b = Site.SignIn(name);
            var page = b.Get(A + "MyProfile");
            Assert.Contains("/Admin/Blogs/Index?status=true", page);
            Assert.DoesNotContain("/Admin/Admin/ViewVender", page);
            Assert.DoesNotContain("/Admin/VendorPackages/Index", page);
            Assert.DoesNotContain("/Admin/OfferMetas/Index", page);
            b.Get(A + "CreateVender");
            Assert.Equal("/", b.Location);
        }
    }
}
