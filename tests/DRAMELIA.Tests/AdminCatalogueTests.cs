// Admin area, catalogue: banners, blogs, categories, offers, offer requests, packages, vendor packages, ads.
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace DRAMELIA.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test runs as an admin user of its own,
    /// signed in through b. me is that user's id, and name is a unique text that marks this test's
    /// rows among those other tests add.
    /// </summary>
    public class AdminCatalogueTests
    {
        readonly string me, name = Site.Unique("cat");
        readonly Browser b;

        public AdminCatalogueTests()
        {
            var admin = Site.Unique("adm");
            me = Site.AddUser(admin, 0);
            b = Site.SignIn(admin);
        }

        static DateTime Now => DateTime.Now;

        // The fields a browser would send from the page's form: inputs (checked boxes only), textareas, selected options.
        static (string, string)[] Form(string page, params (string, string)[] changes)
        {
            // Each post sends back the page's own fields, hidden ids, dates and owners included,
            // with only the changes applied; the verification token and file inputs are left out.
            var f = new Dictionary<string, string>();
            // Singleline lets the lazy select match span line breaks; a textarea match runs to the
            // next '<', which is its whole text when that text holds no markup.
            foreach (Match m in Regex.Matches(page, "<input [^>]*>|<textarea [^>]*>[^<]*|<select [^>]*>.*?</select>", RegexOptions.Singleline))
            {
                // Reads a double-quoted attribute that follows a space and HTML-decodes it; it
                // gives null when the attribute is absent, so an input without a value is sent as
                // an empty string.
                string Attr(string s, string a) => Regex.Match(s, " " + a + "=\"([^\"]*)\"") is var r && r.Success ? WebUtility.HtmlDecode(r.Groups[1].Value) : null;
                var tag = m.Value; var n = Attr(tag, "name"); var type = Attr(tag, "type");
                // A name already seen is skipped, so for a checkbox followed by a hidden input of
                // the same name, the box's value is sent when it is checked and the hidden value
                // otherwise.
                if (n == null || n == "__RequestVerificationToken" || f.ContainsKey(n) || type == "file" || type == "checkbox" && !tag.Contains("checked")) continue;
                // Line breaks just after <textarea> are dropped, as a browser drops the first one.
                // A select sends the value of the option written with selected="selected" as its
                // first attribute, or an empty string if there is none.
                f[n] = tag.StartsWith("<textarea") ? WebUtility.HtmlDecode(tag.Substring(tag.IndexOf('>') + 1).TrimStart('\r', '\n'))
                    : tag.StartsWith("<select") ? Attr(Regex.Match(tag, "<option selected=\"selected\"[^>]*>").Value, "value") ?? "" : Attr(tag, "value") ?? "";
            }
            // A change replaces a field or adds one the page lacked.
            foreach (var c in changes) f[c.Item1] = c.Item2;
            return f.Select(kv => (kv.Key, kv.Value)).ToArray();
        }

        /// <summary>
        /// The sub-category belongs to me unless another user id is given, and its unique name lets
        /// listings be told apart.
        /// </summary>
        object Sub(bool active = true, string user = null) => Site.Insert("OfferSubCategories",
            new { Name = Site.Unique("sub"), Description = "Sub-category description", IsActive = active, UserId = user ?? me, CreatedAt = Now });
        object Cat(object sub, bool active = true) => Site.Insert("OfferCategories",
            new { Name = Site.Unique("cat"), SubCategoryId = sub, IsActive = active, UserId = me, CreatedAt = Now });
        /// <summary>
        /// Each call makes a fresh sub-category and category. Every offer in a test shares name,
        /// has 10 items and the given ItemLeft, so a test tells its offers apart by id.
        /// </summary>
        object Offer(bool active = true, int left = 5) => Site.Insert("Offers", new { Name = name, SalePrice = 100, UnitPrice = 150,
            IsActive = active, IsVerified = false, CategoryId = Cat(Sub()), item = 10, ItemLeft = left, CreatedAt = Now, UserId = me });
        /// <summary>
        /// The request status goes into the IsActive column. In the tests below, status 2 is listed
        /// as pending, approving sets 1 and rejecting sets 3.
        /// </summary>
        object Meta(object offer, int status, bool paid = false, int qty = 2) =>
            Site.Insert("OfferMetas", new { OfferId = offer, Paid = paid, IsActive = status, Quantity = qty, CreatedAt = Now });
        /// <summary>
        /// Limited to 4 offers and 2 ads at price 500; days may be passed as null.
        /// </summary>
        object Package(bool active = true, int? days = 30) => Site.Insert("Packages", new { Name = name, Price = 500, Days = days, IsActive = active,
            IsLimited = true, MaxOfferLimit = 4, AdLimit = true, MaxAdLimit = 2, ShowToAll = false, UserId = me, CreatedAt = Now });
        /// <summary>
        /// Makes a new package on every call, assigned by me and dated today unless by and at are
        /// given.
        /// </summary>
        object VendorPackage(string vendor, int status, string by = null, DateTime? at = null) => Site.Insert("VendorPackages", new { UserId = vendor,
            PackageId = Package(), AssignBy = by ?? me, AssignDate = at ?? DateTime.Today, TotalBill = 500, IsPaid = true, Status = status });

        [Fact]
        public void GatesSendOthersToTheRootArea()
        {
            // Three visitors must each be turned away differently from every admin page: one not
            // signed in, a user added as kind 2, and an inactive user of kind 3.
            var nobody = new Browser();
            var customer = Site.SignIn(Site.AddUserName(2));
            var staff = Site.SignIn(Site.AddUserName(3, active: false));
            foreach (var u in new[] { "Banners/Edit/1", "Blogs?status=true", "Blogs/Edit/1",
                "OfferCategories?status=true", "OfferCategories/Create", "Offer?active=true", "OfferMetas?status=1", "OfferMetas/OfferSale",
                "OfferSubCategories?status=true", "OfferSubCategories/Create", "Packages?status=true",
                "Packages/Delete/1", "VendorPackages?status=1", "VendorPackages/FillPackageDetails", "VendorPackages/PackageSale", "Ads?status=true",
                "Admin/Index", "Admin/ViewStaff?active=true", "VendorPackages/Invoice/1", "VendorPackages/DownloadPdf/1" })
            {
                // Anonymous visitors go to login, kind 2 goes to the site root, and the inactive
                // kind 3 goes to LogOut.
                nobody.Get("/Admin/" + u);
                Assert.Equal("/Account/Login", nobody.Location);
                customer.Get("/Admin/" + u);
                Assert.Equal("/", customer.Location);
                staff.Get("/Admin/" + u);
                Assert.Equal("/Account/LogOut", staff.Location);
            }
            // These actions take only POST, so they are reached by a post carrying the login page.
            foreach (var u in new[] { "Banners/ActiveBanner/1", "Blogs/ActiveBlog/1", "OfferSubCategories/BlockCategory/1",
                "OfferCategories/BlockCategory/1", "OfferCategories/UnBlockCategory/1", "Offer/Block/1", "OfferMetas/ApprovePayment/1",
                "OfferMetas/RejectPayment/1" })
            {
                nobody.Post("/Admin/" + u, nobody.Get("/Account/Login"));
                Assert.Equal("/Account/Login", nobody.Location);
                customer.Post("/Admin/" + u, customer.Get("/Account/Login"));
                Assert.Equal("/", customer.Location);
                staff.Post("/Admin/" + u, staff.Get("/Account/Login"));
                Assert.Equal("/Account/LogOut", staff.Location);
            }
            // getUserName answers an anonymous request with 404 rather than a redirect.
            nobody.Get("/Admin/VendorPackages/getUserName/" + me);
            Assert.Equal(HttpStatusCode.NotFound, nobody.Last.StatusCode);
        }

        [Fact]
        public void GetChangesNoState()
        {
            // Each row starts in the state its action would change: the category and blog are
            // inactive and the request is pending at 2.
            var cat = Cat(Sub(), false);
            var blog = Site.Insert("Blogs", new { Title = name, Description = "twenty characters at least", IsActive = false, UserId = me, CreatedAt = Now });
            var meta = Meta(Offer(), 2);
            foreach (var u in new[] { $"OfferCategories/UnBlockCategory/{cat}", $"Blogs/ActiveBlog/{blog}", $"OfferMetas/ApprovePayment/{meta}" })
            {
                // A GET of these state-changing actions gives 404.
                b.Get("/Admin/" + u);
                Assert.Equal(HttpStatusCode.NotFound, b.Last.StatusCode);
            }
            // All three rows keep their values, so the GETs changed nothing.
            Assert.Equal(false, Site.Col("OfferCategories", "IsActive", cat));
            Assert.Equal(false, Site.Col("Blogs", "IsActive", blog));
            Assert.Equal(2, Site.Col("OfferMetas", "IsActive", meta));
        }

        [Fact]
        public void StaffWithoutTheRightIsSentHome()
        {
            // An active kind-3 user is not sent to LogOut like the inactive one above, but lacks
            // the rights these pages check, so each page sends it to the root.
            var staffName = Site.AddUserName(3);
            var s = Site.SignIn(staffName);
            // The login page is fetched once and passed to every post below.
            var token = s.Get("/Account/Login");
            object sub = Sub(), cat = Cat(sub), offer = Offer(), package = Package();
            var blog = Site.Insert("Blogs", new { Title = name, Description = "twenty characters at least", IsActive = true, UserId = me, CreatedAt = Now });
            foreach (var u in new[] { "OfferMetas/Index?status=1", "Blogs/Create", "Offer/Index?active=true", "Packages/Index?status=true" })
            {
                s.Get("/Admin/" + u);
                Assert.Equal("/", s.Location);
            }
            // Each post would create, edit, block or delete if it were allowed. Every edit sets
            // IsActive false, so any post that wrongly got through shows up in the checks below.
            var posts = new (string, (string, string)[])[] {
                ("Blogs/Create", new[] { ("Title", "x" + name), ("Description", "twenty characters at least") }),
                ("Blogs/Edit", new[] { ("Id", blog.ToString()), ("Title", "x"), ("Description", "twenty characters at least"), ("IsActive", "false") }),
                ("OfferCategories/Edit", new[] { ("Id", cat.ToString()), ("Name", "x"), ("SubCategoryId", sub.ToString()), ("IsActive", "false") }),
                ($"OfferCategories/BlockCategory/{cat}", new (string, string)[0]), ($"OfferSubCategories/BlockCategory/{sub}", new (string, string)[0]),
                ("OfferSubCategories/Edit", new[] { ("Id", sub.ToString()), ("Name", "x"), ("IsActive", "false") }),
                ("Offer/Edit", new[] { ("Id", offer.ToString()), ("Name", "x"), ("SalePrice", "1"), ("UnitPrice", "2"), ("IsActive", "false") }),
                ($"Offer/Block/{offer}", new (string, string)[0]), ($"Packages/Delete/{package}", new (string, string)[0]),
                ("Packages/Edit", new[] { ("Id", package.ToString()), ("Name", "x"), ("Price", "1"), ("IsActive", "false") }) };
            foreach (var (u, fields) in posts)
            {
                s.Post("/Admin/" + u, token, fields);
                Assert.Equal("/", s.Location);
            }
            // No blog was created and every row is still active, so all the posts were refused
            // before saving.
            Assert.Equal(0L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Blogs\" WHERE \"Title\" = @p0", "x" + name));
            foreach (var (table, id) in new[] { ("Blogs", blog), ("OfferCategories", cat), ("OfferSubCategories", sub), ("Offers", offer), ("Packages", package) })
                Assert.Equal(true, Site.Col(table, "IsActive", id));
            // Setting CategoryManagement in the database lets the same browser block the category
            // without signing in again. So the right is checked on each request, not fixed in the
            // cookie made at sign-in.
            Site.Scalar("UPDATE \"dbo\".\"AspNetUsers\" SET \"CategoryManagement\" = true WHERE \"UserName\" = @p0", staffName);
            s.Post($"/Admin/OfferCategories/BlockCategory/{cat}", token);
            // status=False, with a capital F, is how a .NET bool prints, so the redirect leads to
            // the list for the category's new state.
            Assert.Equal("/Admin/OfferCategories?status=False", s.Location);
            Assert.Equal(false, Site.Col("OfferCategories", "IsActive", cat));
        }

        [Fact]
        public void BannersIndexListsMyBannersByActivity()
        {
            // Three banners: an active and an inactive one of me, and an active one of another
            // admin, which must not appear.
            Site.Insert("Banners", new { Title = name + "on", IsActive = true, UserId = me, CreatedAt = Now });
            Site.Insert("Banners", new { Title = name + "off", IsActive = false, UserId = me, CreatedAt = Now });
            Site.Insert("Banners", new { Title = name + "other", IsActive = true, UserId = Site.AddUser(Site.Unique("a"), 0), CreatedAt = Now });
            var page = b.Get("/Admin/Banners/Index?active=true");
            Assert.Contains("Active banners", page);
            Assert.Contains(name + "on", page);
            Assert.DoesNotContain(name + "off", page);
            Assert.DoesNotContain(name + "other", page);
            Assert.Contains(name + "off", b.Get("/Admin/Banners/Index?active=false"));
        }

        [Fact]
        public void BannerCreateSavesPictureUnderImgBanner()
        {
            // PostFile attaches an upload named pic.png to the fields. The redirect's active=True
            // follows the new banner's IsActive.
            b.PostFile("/Admin/Banners/Create", b.Get("/Admin/Banners/Create"), "pic.png", ("Title", name), ("Description", "d"), ("IsActive", "true"));
            Assert.Equal("/Admin/Banners?active=True", b.Location);
            Assert.Contains("Banner added.", b.Get(b.Location));
            // The thumbnail path starts with /img/Banner/ and the uploaded name. Fetching it with
            // status 200 shows the file was stored where the site serves it.
            var thumb = (string)Site.Scalar("SELECT \"Thumbnail\" FROM \"dbo\".\"Banners\" WHERE \"Title\" = @p0 AND \"UserId\" = @p1 AND \"IsActive\"", name, me);
            Assert.StartsWith("/img/Banner/pic", thumb);
            b.Get(thumb);
            Assert.Equal(HttpStatusCode.OK, b.Last.StatusCode);
        }

        [Fact]
        public void BannerEditKeepsHiddenFields()
        {
            // A fixed CreatedAt lets the test see that the edit keeps it rather than stamping a
            // new one.
            var id = Site.Insert("Banners", new { Title = "old", IsActive = true, UserId = me, CreatedAt = new DateTime(2020, 5, 6, 7, 8, 9) });
            var page = b.Get($"/Admin/Banners/Edit/{id}");
            // Only the title changes; the hidden CreatedAt and UserId travel back through the
            // posted form.
            b.Post("/Admin/Banners/Edit", page, Form(page, ("Title", name)));
            Assert.Contains("Banner updated.", b.Get(b.Location));
            Assert.Equal(name, Site.Col("Banners", "Title", id));
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), Site.Col("Banners", "CreatedAt", id));
            Assert.Equal(me, Site.Col("Banners", "UserId", id));
            // The edit must set UpdatedAt.
            Assert.NotNull(Site.Col("Banners", "UpdatedAt", id) as DateTime?);
            // An id with no banner gives 404.
            b.Get("/Admin/Banners/Edit/0");
            Assert.Equal(HttpStatusCode.NotFound, b.Last.StatusCode);
        }

        [Fact]
        public void ActiveBannerActivates()
        {
            var id = Site.Insert("Banners", new { Title = name, IsActive = false, UserId = me, CreatedAt = Now });
            // Activates an inactive banner through Press, then checks the column and the message
            // on the page the action redirects to.
            b.Press($"/Admin/Banners/ActiveBanner/{id}", "/Admin/Banners/Index?active=false");
            Assert.Equal(true, Site.Col("Banners", "IsActive", id));
            Assert.Contains("Banner activated.", b.Get(b.Location));
        }

        [Fact]
        public void BannerDeleteDeactivates()
        {
            var id = Site.Insert("Banners", new { Title = name, IsActive = true, UserId = me, CreatedAt = Now });
            // The GET shows a confirmation page naming the banner. Only the POST acts, and it
            // deactivates the row instead of removing it.
            var page = b.Get($"/Admin/Banners/Delete/{id}");
            Assert.Contains(name, page);
            b.Post($"/Admin/Banners/Delete/{id}", page);
            Assert.Equal(false, Site.Col("Banners", "IsActive", id));
            Assert.Contains("Banner deactivated.", b.Get(b.Location));
        }

        [Fact]
        public void BlogsIndexListsMyBlogsByStatus()
        {
            Site.Insert("Blogs", new { Title = name + "on", Description = "twenty characters at least", IsActive = true, UserId = me, CreatedAt = Now });
            Site.Insert("Blogs", new { Title = name + "off", Description = "twenty characters at least", IsActive = false, UserId = me, CreatedAt = Now });
            var page = b.Get("/Admin/Blogs/Index?status=true");
            Assert.Contains(name + "on", page);
            Assert.DoesNotContain(name + "off", page);
            page = b.Get("/Admin/Blogs/Index?status=false");
            // The list of inactive blogs carries the heading Expire blogs.
            Assert.Contains("Expire blogs", page);
            Assert.Contains(name + "off", page);
        }

        [Fact]
        public void BlogCreateTakesHtmlAndRefusesShortDescription()
        {
            var form = b.Get("/Admin/Blogs/Create");
            // This description has 9 characters, under the 20 required, so the page comes back
            // with the error and no row is saved.
            var page = b.PostFile("/Admin/Blogs/Create", form, "p.png", ("Title", name), ("Description", "too short"), ("Url", "u"));
            Assert.Contains("The Description must be atleast 20 characters.", page);
            Assert.Equal(0L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Blogs\" WHERE \"Title\" = @p0", name));
            // The same form page is posted again. The HTML description passes and is stored as
            // sent, tags included.
            b.PostFile("/Admin/Blogs/Create", form, "p.png", ("Title", name), ("Description", "<p>A description in <b>HTML</b></p>"), ("Url", "u"));
            Assert.Equal("/Admin/Blogs?status=True", b.Location);
            Assert.Contains("Blog added.", b.Get(b.Location));
            var id = Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"Blogs\" WHERE \"Title\" = @p0 AND \"UserId\" = @p1 AND \"IsActive\"", name, me);
            Assert.StartsWith("/img/Blog/p", (string)Site.Col("Blogs", "Thumbnail", id));
            Assert.Equal("<p>A description in <b>HTML</b></p>", Site.Col("Blogs", "Description", id));
        }

        [Fact]
        public void BlogEditSaves()
        {
            // CreatedAt is fixed so it can be checked after the edit; the new upload q.png
            // replaces the thumbnail.
            var id = Site.Insert("Blogs", new { Title = "old", Description = "twenty characters at least", IsActive = true, UserId = me, CreatedAt = new DateTime(2021, 1, 2) });
            var page = b.Get($"/Admin/Blogs/Edit/{id}");
            b.PostFile("/Admin/Blogs/Edit", page, "q.png", Form(page, ("Title", name)));
            Assert.Contains("Blog updated.", b.Get(b.Location));
            Assert.Equal(name, Site.Col("Blogs", "Title", id));
            Assert.Equal(new DateTime(2021, 1, 2), Site.Col("Blogs", "CreatedAt", id));
            Assert.StartsWith("/img/Blog/q", (string)Site.Col("Blogs", "Thumbnail", id));
        }

        [Fact]
        public void BlogDeleteExpires()
        {
            // Delete marks the blog inactive, which the site shows as expired, instead of removing
            // the row.
            var id = Site.Insert("Blogs", new { Title = name, Description = "twenty characters at least", IsActive = true, UserId = me, CreatedAt = Now });
            b.Post($"/Admin/Blogs/Delete/{id}", b.Get($"/Admin/Blogs/Delete/{id}"));
            Assert.Equal(false, Site.Col("Blogs", "IsActive", id));
            Assert.Contains("Blog expired.", b.Get(b.Location));
        }

        [Fact]
        public void ActiveBlogActivates()
        {
            var id = Site.Insert("Blogs", new { Title = name, Description = "twenty characters at least", IsActive = false, UserId = me, CreatedAt = Now });
            b.Press($"/Admin/Blogs/ActiveBlog/{id}", "/Admin/Blogs/Index?status=false");
            Assert.Equal(true, Site.Col("Blogs", "IsActive", id));
            Assert.Contains("Blog activated.", b.Get(b.Location));
        }

        [Fact]
        public void SubCategoriesIndexListsMineByStatus()
        {
            // Names are read back from the rows because Sub makes them unique. other is active but
            // owned by another admin, so it must not be listed.
            var on = Site.Col("OfferSubCategories", "Name", Sub());
            var off = Site.Col("OfferSubCategories", "Name", Sub(false));
            var other = Site.Col("OfferSubCategories", "Name", Sub(true, Site.AddUser(Site.Unique("a"), 0)));
            var page = b.Get("/Admin/OfferSubCategories/Index?status=true");
            Assert.Contains((string)on, page);
            Assert.DoesNotContain((string)off, page);
            Assert.DoesNotContain((string)other, page);
            Assert.Contains((string)off, b.Get("/Admin/OfferSubCategories/Index?status=false"));
        }

        [Fact]
        public void SubCategoryCreateTakesOnlyImages()
        {
            var form = b.Get("/Admin/OfferSubCategories/Create");
            // A .txt upload is refused with 400 and saves nothing.
            b.PostFile("/Admin/OfferSubCategories/Create", form, "notes.txt", ("Name", name), ("Description", "A sub-category description"));
            Assert.Equal(HttpStatusCode.BadRequest, b.Last.StatusCode);
            b.PostFile("/Admin/OfferSubCategories/Create", form, "s.png", ("Name", name), ("Description", "A sub-category description"));
            Assert.Equal("/Admin/OfferSubCategories?status=True", b.Location);
            Assert.Contains(name, b.Get(b.Location));
            // string_agg joins the Thumbnail of every row with this name and owner using commas. A
            // single path with no comma means only the .png post saved a row.
            var thumb = Site.Scalar("SELECT string_agg(\"Thumbnail\", ',') FROM \"dbo\".\"OfferSubCategories\" WHERE \"Name\" = @p0 AND \"UserId\" = @p1", name, me);
            Assert.StartsWith("/img/subcategory/s", (string)thumb);
            Assert.DoesNotContain(",", (string)thumb);
        }

        [Fact]
        public void SubCategoryEditSaves()
        {
            var id = Sub();
            var page = b.Get($"/Admin/OfferSubCategories/Edit/{id}");
            // The page's own fields are posted back with a new name and the file e.png; the owner
            // must stay me.
            b.PostFile("/Admin/OfferSubCategories/Edit", page, "e.png", Form(page, ("Name", name)));
            Assert.Contains("Sub-category updated.", b.Get(b.Location));
            Assert.Equal(name, Site.Col("OfferSubCategories", "Name", id));
            Assert.Equal(me, Site.Col("OfferSubCategories", "UserId", id));
            Assert.StartsWith("/img/subcategory/e", (string)Site.Col("OfferSubCategories", "Thumbnail", id));
        }

        [Fact]
        public void SubCategoryBlock()
        {
            var id = Sub();
            // Blocking redirects to the list of blocked sub-categories, status=False.
            b.Press($"/Admin/OfferSubCategories/BlockCategory/{id}", "/Admin/OfferSubCategories/Index?status=true");
            Assert.Equal("/Admin/OfferSubCategories?status=False", b.Location);
            Assert.Equal(false, Site.Col("OfferSubCategories", "IsActive", id));
        }

        [Fact]
        public void CategoriesIndexListsMineByStatus()
        {
            // Each category gets a fresh sub-category; only the active one may appear on the
            // status=true list.
            var on = (string)Site.Col("OfferCategories", "Name", Cat(Sub()));
            var off = (string)Site.Col("OfferCategories", "Name", Cat(Sub(), false));
            var page = b.Get("/Admin/OfferCategories/Index?status=true");
            Assert.Contains(on, page);
            Assert.DoesNotContain(off, page);
            Assert.Contains(off, b.Get("/Admin/OfferCategories/Index?status=false"));
        }

        [Fact]
        public void CategoryCreateTakesOnlyImages()
        {
            var sub = Sub();
            var form = b.Get("/Admin/OfferCategories/Create");
            // The create form offers the new sub-category as an option, with its id as the value.
            Assert.Contains($"<option value=\"{sub}\">", form);
            var fields = new[] { ("Name", name), ("SubCategoryId", sub.ToString()), ("Description", "A category description") };
            // A .pdf upload is refused with 400; the .png post with the same fields succeeds.
            b.PostFile("/Admin/OfferCategories/Create", form, "c.pdf", fields);
            Assert.Equal(HttpStatusCode.BadRequest, b.Last.StatusCode);
            b.PostFile("/Admin/OfferCategories/Create", form, "c.png", fields);
            Assert.Contains("Category added.", b.Get(b.Location));
            var id = Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"OfferCategories\" WHERE \"Name\" = @p0 AND \"UserId\" = @p1", name, me);
            Assert.Equal(sub, Site.Col("OfferCategories", "SubCategoryId", id));
            Assert.StartsWith("/img/category/c", (string)Site.Col("OfferCategories", "Thumbnail", id));
        }

        [Fact]
        public void CategoryEditSaves()
        {
            var id = Cat(Sub());
            var sub2 = Sub();
            var page = b.Get($"/Admin/OfferCategories/Edit/{id}");
            // The SubCategoryId field moves the category to sub2 while the owner is kept.
            b.PostFile("/Admin/OfferCategories/Edit", page, "e.png", Form(page, ("Name", name), ("SubCategoryId", sub2.ToString())));
            Assert.Contains("Category updated.", b.Get(b.Location));
            Assert.Equal(name, Site.Col("OfferCategories", "Name", id));
            Assert.Equal(sub2, Site.Col("OfferCategories", "SubCategoryId", id));
            Assert.Equal(me, Site.Col("OfferCategories", "UserId", id));
        }

        [Fact]
        public void CategoryBlock()
        {
            var id = Cat(Sub());
            b.Press($"/Admin/OfferCategories/BlockCategory/{id}", "/Admin/OfferCategories/Index?status=true");
            Assert.Equal("/Admin/OfferCategories?status=False", b.Location);
            Assert.Equal(false, Site.Col("OfferCategories", "IsActive", id));
        }

        [Fact]
        public void CategoryUnBlock()
        {
            var id = Cat(Sub(), false);
            // Unblocking leads to status=True, as blocking leads to status=False: each time the
            // list for the category's new state.
            b.Press($"/Admin/OfferCategories/UnBlockCategory/{id}", "/Admin/OfferCategories/Index?status=false");
            Assert.Equal("/Admin/OfferCategories?status=True", b.Location);
            Assert.Equal(true, Site.Col("OfferCategories", "IsActive", id));
        }

        [Fact]
        public void OffersIndexListsByActivityWithCategory()
        {
            var id = Offer();
            // The category name is read by joining the offer to the category Offer made for it;
            // the active list must show it beside the offer.
            var cat = (string)Site.Scalar("SELECT c.\"Name\" FROM \"dbo\".\"Offers\" o JOIN \"dbo\".\"OfferCategories\" c ON c.\"Id\" = o.\"CategoryId\" WHERE o.\"Id\" = @p0", id);
            var page = b.Get("/Admin/Offer/Index?active=true");
            Assert.Contains(name, page);
            Assert.Contains(cat, page);
            // The offer is active, so the inactive list must not show it.
            Assert.DoesNotContain(name, b.Get("/Admin/Offer/Index?active=false"));
        }

        [Fact]
        public void OfferCreateSetsStock()
        {
            var cat = Cat(Sub());
            var form = b.Get("/Admin/Offer/Create");
            // item 7 is the stock given at creation, and the saved ItemLeft must start at the same
            // 7.
            b.Post("/Admin/Offer/Create", form, Form(form, ("Name", name), ("Description", "An offer description of length"),
                ("SalePrice", "100"), ("UnitPrice", "150"), ("item", "7"), ("CategoryId", cat.ToString())));
            Assert.Equal("/Admin/Offer?active=True", b.Location);
            var id = Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"Offers\" WHERE \"Name\" = @p0 AND \"UserId\" = @p1 AND \"IsActive\"", name, me);
            Assert.Equal(7, Site.Col("Offers", "ItemLeft", id));
            Assert.Equal(cat, Site.Col("Offers", "CategoryId", id));
        }

        [Fact]
        public void FillCategoriesAnswersTheSubCategorysCategories()
        {
            var sub = Sub();
            var mine = (string)Site.Col("OfferCategories", "Name", Cat(sub));
            var other = (string)Site.Col("OfferCategories", "Name", Cat(Sub()));
            // A browser that is not signed in asks here, so the JSON is open to anonymous callers.
            // It holds Name then SubCategoryId, and only for categories of the given sub-category.
            var json = new Browser().Get($"/Admin/Offer/FillCategories?SubCategoryId={sub}");
            Assert.Contains($"\"Name\":\"{mine}\",\"SubCategoryId\":{sub}", json);
            Assert.DoesNotContain(other, json);
        }

        [Fact]
        public void OfferEditKeepsStockAndRefusesUnitPriceNotAboveSalePrice()
        {
            var id = Offer(left: 3);
            // Set outside the form, so the test can check that the edit leaves them as they were.
            Site.Scalar("UPDATE \"dbo\".\"Offers\" SET \"ExpiryDate\" = '2030-01-02', \"InvoiceId\" = 9 WHERE \"Id\" = @p0", id);
            var page = b.Get($"/Admin/Offer/Edit/{id}");
            // UnitPrice 100 equals the SalePrice of 100 and is refused: it must be strictly
            // greater.
            var refused = b.Post("/Admin/Offer/Edit", page, Form(page, ("Name", "x"), ("UnitPrice", "100")));
            Assert.Contains("UnitPrice must be greater than SalePrice.", refused);
            Assert.Equal(name, Site.Col("Offers", "Name", id));
            // 101 passes. The same unchanged page is posted again, so every other field is the
            // offer's own.
            b.Post("/Admin/Offer/Edit", page, Form(page, ("Name", name + "x"), ("UnitPrice", "101")));
            Assert.Equal("/Admin/Offer?active=True", b.Location);
            Assert.Equal(name + "x", Site.Col("Offers", "Name", id));
            Assert.Equal(101, Site.Col("Offers", "UnitPrice", id));
            // ItemLeft stays 3 rather than being reset to the 10 items, and InvoiceId, owner and
            // ExpiryDate keep their values; the date column comes back as a DateOnly.
            Assert.Equal(3, Site.Col("Offers", "ItemLeft", id));
            Assert.Equal(9, Site.Col("Offers", "InvoiceId", id));
            Assert.Equal(me, Site.Col("Offers", "UserId", id));
            Assert.Equal(new DateOnly(2030, 1, 2), Site.Col("Offers", "ExpiryDate", id));
        }

        [Fact]
        public void OfferDeleteDeactivates()
        {
            var id = Offer();
            // Delete only sets IsActive false and redirects to the active list.
            b.Post($"/Admin/Offer/Delete/{id}", b.Get($"/Admin/Offer/Delete/{id}"));
            Assert.Equal("/Admin/Offer?active=True", b.Location);
            Assert.Equal(false, Site.Col("Offers", "IsActive", id));
            Assert.Contains("Offer blocked.", b.Get(b.Location));
        }

        [Fact]
        public void OfferBlock()
        {
            var id = Offer();
            b.Press($"/Admin/Offer/Block/{id}", "/Admin/Offer/Index?active=true");
            Assert.Equal(false, Site.Col("Offers", "IsActive", id));
            // The page the block redirects to carries the message and still names the offer.
            var page = b.Get(b.Location);
            Assert.Contains("Offer blocked.", page);
            Assert.Contains(name, page);
        }

        [Fact]
        public void OfferRequestsIndexByStatus()
        {
            var id = Meta(Offer(), 2);
            // A request of status 2 is listed under both status=pending and status=2, and not
            // under approved.
            Assert.Contains($"<td>#{id}</td>", b.Get("/Admin/OfferMetas/Index?status=pending"));
            Assert.Contains($"<td>#{id}</td>", b.Get("/Admin/OfferMetas/Index?status=2"));
            Assert.DoesNotContain($"<td>#{id}</td>", b.Get("/Admin/OfferMetas/Index?status=approved"));
        }

        [Fact]
        public void ApprovePayment()
        {
            var id = Meta(Offer(), 2);
            // Approving turns status 2 into 1, and the page redirected to lists the request with
            // the message.
            b.Press($"/Admin/OfferMetas/ApprovePayment/{id}", "/Admin/OfferMetas/Index?status=pending");
            Assert.Equal(1, Site.Col("OfferMetas", "IsActive", id));
            var page = b.Get(b.Location);
            Assert.Contains("Request approved.", page);
            Assert.Contains($"<td>#{id}</td>", page);
        }

        [Fact]
        public void RejectPaymentReturnsStock()
        {
            var offer = Offer(left: 5);
            var id = Meta(offer, 2, qty: 2);
            // Rejecting sets status 3 and gives the quantity back to stock: 5 left plus 2
            // requested makes 7.
            b.Press($"/Admin/OfferMetas/RejectPayment/{id}", "/Admin/OfferMetas/Index?status=pending");
            Assert.Equal(3, Site.Col("OfferMetas", "IsActive", id));
            Assert.Equal(7, Site.Col("Offers", "ItemLeft", offer));
            Assert.Contains("Request rejected.", b.Get(b.Location));
        }

        [Fact]
        public void OfferSaleListsPaidRequests()
        {
            // Both requests have status 1; only the one with Paid set may appear on the sale list.
            var paid = Meta(Offer(), 1, paid: true);
            var unpaid = Meta(Offer(), 1);
            var page = b.Get("/Admin/OfferMetas/OfferSale");
            Assert.Contains($"<td>#{paid}</td>", page);
            Assert.DoesNotContain($"<td>#{unpaid}</td>", page);
        }

        [Fact]
        public void PackagesIndexListsMineByStatus()
        {
            Package();
            // A new package is active, so it shows on the status=true list and not on the list of
            // blocked packages.
            Assert.Contains(name, b.Get("/Admin/Packages/Index?status=true"));
            var page = b.Get("/Admin/Packages/Index?status=false");
            Assert.Contains("Block packages", page);
            Assert.DoesNotContain(name, page);
        }

        [Fact]
        public void PackageCreateFillsUnlimitedOffers()
        {
            var form = b.Get("/Admin/Packages/Create");
            // Offers stay as the empty create form leaves them, while AdLimit is set with a
            // maximum of 5. The saved MaxOfferLimit of 100 is the value the site fills in when
            // offers are not limited.
            b.Post("/Admin/Packages/Create", form, Form(form, ("Name", name), ("Price", "300"), ("Days", "10"), ("AdLimit", "true"), ("MaxAdLimit", "5")));
            Assert.Contains("Package added.", b.Get(b.Location));
            var id = Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"Packages\" WHERE \"Name\" = @p0 AND \"UserId\" = @p1 AND \"IsActive\"", name, me);
            Assert.Equal(100, Site.Col("Packages", "MaxOfferLimit", id));
            Assert.Equal(5, Site.Col("Packages", "MaxAdLimit", id));
        }

        [Fact]
        public void PackageEditFillsLimitsWhenUnlimited()
        {
            var id = Package();
            var page = b.Get($"/Admin/Packages/Edit/{id}");
            // Form may hold either a checkbox value or its hidden companion for IsLimited and
            // AdLimit. Both are dropped and sent as false, so the package's limits of 4 offers and
            // 2 ads each become 100.
            var fields = Form(page, ("Price", "700")).Where(f => f.Item1 != "IsLimited" && f.Item1 != "AdLimit").ToList();
            b.Post("/Admin/Packages/Edit", page, fields.Concat(new[] { ("IsLimited", "false"), ("AdLimit", "false") }).ToArray());
            Assert.Contains("Package updated.", b.Get(b.Location));
            Assert.Equal(700, Site.Col("Packages", "Price", id));
            Assert.Equal(100, Site.Col("Packages", "MaxOfferLimit", id));
            Assert.Equal(100, Site.Col("Packages", "MaxAdLimit", id));
            Assert.Equal(me, Site.Col("Packages", "UserId", id));
        }

        [Fact]
        public void PackageDeleteBlocks()
        {
            var id = Package();
            // Delete only blocks the package.
            b.Post($"/Admin/Packages/Delete/{id}", b.Get($"/Admin/Packages/Delete/{id}"));
            Assert.Equal(false, Site.Col("Packages", "IsActive", id));
            Assert.Contains("Package blocked.", b.Get(b.Location));
        }

        [Fact]
        public void VendorPackageCreateAssignsThePackage()
        {
            var vendorName = Site.Unique("ven");
            var vendor = Site.AddUser(vendorName, 1);
            var package = Package();
            var form = b.Get("/Admin/VendorPackages/Create");
            // The kind-1 vendor appears in the form's user list, with its id as the value and its
            // user name as the text.
            Assert.Contains($"<option value=\"{vendor}\">{vendorName}</option>", form);
            // Only UserId and PackageId are posted; the site fills in everything else.
            b.Post("/Admin/VendorPackages/Create", form, ("UserId", vendor), ("PackageId", package.ToString()));
            Assert.Equal("/Admin/VendorPackages?status=approved", b.Location);
            Assert.Contains(vendorName, b.Get(b.Location));
            var id = Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"VendorPackages\" WHERE \"UserId\" = @p0 AND \"PackageId\" = @p1", vendor, package);
            Assert.Equal(me, Site.Col("VendorPackages", "AssignBy", id));
            // Assigned by me today, it expires after the package's 30 days.
            Assert.Equal(DateOnly.FromDateTime(DateTime.Today), Site.Col("VendorPackages", "AssignDate", id));
            Assert.Equal(DateOnly.FromDateTime(DateTime.Today.AddDays(30)), Site.Col("VendorPackages", "ExpireDate", id));
            // Taken from the package: the bill of 500 is its price, OfferLeft 4 and AdLeft 2 are
            // its limits, and InvoiceValidity 30 is its days. Status is 1 and IsPaid is true.
            Assert.Equal(new object[] { 500, 1, true, 4, 2, 30 }, new[] { "TotalBill", "Status", "IsPaid", "OfferLeft", "AdLeft", "InvoiceValidity" }.Select(c => Site.Col("VendorPackages", c, id)));
        }

        [Fact]
        public void FillPackageDetailsAnswersPriceAndDays()
        {
            var json = b.Get($"/Admin/VendorPackages/FillPackageDetails?PackageId={Package(days: 12)}");
            Assert.Contains("\"Price\":500", json);
            Assert.Contains("\"Days\":12", json);
        }

        [Fact]
        public void VendorPackagesIndexByStatus()
        {
            var vendorName = Site.Unique("ven");
            VendorPackage(Site.AddUser(vendorName, 1), 0);
            // A vendor package of status 0 is listed under status=0 and status=pending, not under
            // approved.
            Assert.Contains(vendorName, b.Get("/Admin/VendorPackages?status=0"));
            Assert.Contains(vendorName, b.Get("/Admin/VendorPackages/Index?status=pending"));
            Assert.DoesNotContain(vendorName, b.Get("/Admin/VendorPackages/Index?status=approved"));
        }

        [Fact]
        public void PackageSaleSumsByAssigningUser()
        {
            var staffName = Site.Unique("stf");
            var staff = Site.AddUser(staffName, 3, createdBy: me);
            var vendor = Site.AddUser(Site.Unique("ven"), 1);
            // Two packages, each billed 500, are assigned by the staff member on two days inside
            // the first range below.
            VendorPackage(vendor, 1, staff, new DateTime(2001, 2, 3));
            VendorPackage(vendor, 1, staff, new DateTime(2001, 2, 4));
            var page = b.Get("/Admin/VendorPackages/PackageSale?f=2001-02-01&d=2001-02-28");
            // Between f and d the report shows one row for the staff member: 2 packages for a
            // total of 1000, twice 500.
            Assert.Matches($">{staffName}</a></td>\\s*<td>2</td>\\s*<td>1000</td>", page);
            // A range starting after both assign days leaves the staff member out, and so does no
            // range at all.
            Assert.DoesNotContain(staffName, b.Get("/Admin/VendorPackages/PackageSale?f=2001-02-05&d=2001-02-28"));
            Assert.DoesNotContain(staffName, b.Get("/Admin/VendorPackages/PackageSale"));
        }

        [Fact]
        public void AnalyticsSummaryListsTheUsersPackages()
        {
            var staffName = Site.Unique("stf");
            var staff = Site.AddUser(staffName, 3, createdBy: me);
            var in1 = VendorPackage(Site.AddUser(Site.Unique("ven"), 1), 1, staff, new DateTime(2002, 3, 4));
            var out1 = VendorPackage(Site.AddUser(Site.Unique("ven"), 1), 1, staff, new DateTime(2002, 4, 4));
            // Only the package assigned inside the range from f to d is listed for that user name;
            // the other was assigned a month later.
            var page = b.Get($"/Admin/VendorPackages/AnalyticsSummary?f=2002-03-01&d=2002-03-31&username={staffName}");
            Assert.Contains($"<td>#{in1}</td>", page);
            Assert.DoesNotContain($"<td>#{out1}</td>", page);
        }

        [Fact]
        public void InvoiceShowsTheFigures()
        {
            var vendorName = Site.Unique("ven");
            var id = VendorPackage(Site.AddUser(vendorName, 1), 1);
            // Bill and expiry are set directly so the invoice can be checked against known
            // figures; the date prints as year-month-day.
            Site.Scalar("UPDATE \"dbo\".\"VendorPackages\" SET \"TotalBill\" = 4321, \"ExpireDate\" = '2031-07-08' WHERE \"Id\" = @p0", id);
            var page = b.Get($"/Admin/VendorPackages/Invoice/{id}");
            Assert.Contains("<td id=\"TotalBill\">4321</td>", page);
            Assert.Contains("<td id=\"ExpireDate\">2031-07-08</td>", page);
            Assert.Contains($"<td id=\"Vendor\">{vendorName}</td>", page);
            // The invoice names the assigning admin, me, by user name.
            Assert.Contains($"<td id=\"UserName\">{Site.Col("AspNetUsers", "UserName", me)}</td>", page);
        }

        [Fact]
        public async Task DownloadPdfIsAPdf()
        {
            var id = VendorPackage(Site.AddUser(Site.Unique("ven"), 1), 1);
            // The raw client is used to read the headers and bytes. The PDF is made by
            // ActionAsPdf, so wkhtmltopdf must be on the machine serving the site.
            var r = await b.Client.GetAsync($"/Admin/VendorPackages/DownloadPdf/{id}");
            Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
            // A PDF file starts with the four bytes %PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(await r.Content.ReadAsByteArrayAsync(), 0, 4));
            Assert.Equal("Report.pdf", r.Content.Headers.ContentDisposition.FileName);
        }

        [Fact]
        public void AdsIndexByStatus()
        {
            // The active ad belongs to a vendor and the inactive one has no user, yet both are
            // listed, so ads are not filtered by owner the way banners are.
            Site.Insert("Ads", new { Title = name + "on", AdCategory = 0, IsActive = true, UserId = Site.AddUser(Site.Unique("ven"), 1), CreatedAt = Now });
            Site.Insert("Ads", new { Title = name + "off", AdCategory = 1, IsActive = false, CreatedAt = Now });
            var page = b.Get("/Admin/Ads/Index?status=true");
            Assert.Contains(name + "on", page);
            Assert.Contains("Left Home Page Ads", page);
            Assert.DoesNotContain(name + "off", page);
            Assert.Contains(name + "off", b.Get("/Admin/Ads?status=false"));
        }
    }
}
