/*
 * Tests the public marketplace pages against a running site. Each test writes its own rows through
 * Site, named with Site.Unique so rows from other tests or earlier runs can't match. It then
 * fetches pages with a Browser and checks the HTML or the redirect Location. ShopData builds the
 * sub-category, category and offer chain the shop pages read. Tests run one at a time, because
 * Site's assembly attribute turns off parallel runs.
 */
using Xunit;

namespace DRAMELIA.Tests
{
    // Rows the shop and customer tests share: a signed-in user, an offer with its category, an offer request.
    static class ShopData
    {
        // An active (or not) offer of the vendor in a category of its own sub-category: (offer, category, sub-category).
        public static (int Id, int Cat, int Sub) Offer(string vendor, string name, int price, int left = 10, bool active = true)
        {
            // Each call makes its own sub-category and category, so filtering by this offer's Cat
            // or Sub matches this offer and no other.
            var sub = (int)Site.Insert("OfferSubCategories", new { Name = Site.Unique("sub"), IsActive = true, CreatedAt = DateTime.Now });
            var cat = (int)Site.Insert("OfferCategories", new { Name = Site.Unique("cat"), SubCategoryId = sub, IsActive = true, CreatedAt = DateTime.Now });
            // SalePrice is one below UnitPrice, so price 1500 stores 1499 and 1500. item and
            // ItemLeft both get the stock count, and IsVerified is set true.
            var id = (int)Site.Insert("Offers", new { Name = name, SalePrice = price - 1, UnitPrice = price, IsActive = active, IsVerified = true,
                CategoryId = cat, item = left, ItemLeft = left, UserId = vendor, CreatedAt = DateTime.Now });
            return (id, cat, sub);
        }

        // An OfferMetas row (status: approved 0, pending 2, rejected 3).
        public static int Meta(int offer, string user, int status, int quantity = 1) => (int)Site.Insert("OfferMetas",
            new { OfferId = offer, UserId = user, IsActive = status, Quantity = quantity, Paid = false, CreatedAt = DateTime.Now });
    }

    public class ShopTests
    {
        [Fact]
        public void HomePageShowsSliderTextsSplashAndCategories()
        {
            string banner = Site.Unique("banner"), off = Site.Unique("offbanner"), text = Site.Unique("slider text of twenty "), splash = Site.Unique("splash");
            Site.Insert("Banners", new { Title = banner, IsActive = true, CreatedAt = DateTime.Now });
            Site.Insert("Banners", new { Title = off, IsActive = false, CreatedAt = DateTime.Now });
            Site.Insert("SliderTexts", new { BannerText = text, CreatedAt = DateTime.Now });
            Site.Insert("SpalshScreens", new { Name = splash, CreatedAt = DateTime.Now });
            // The offer is made only to have an active sub-category whose shop link the home page
            // must render.
            var sub = ShopData.Offer(Site.AddUser(Site.Unique("v"), 1), "o", 10).Sub;
            var page = new Browser().Get("/");
            Assert.Contains(banner, page);
            Assert.DoesNotContain(off, page);
            Assert.Contains(text, page);
            Assert.Contains(splash, page);
            // The ampersand appears as &amp; because the link sits in an HTML attribute. The
            // closing quote and > keep sub-category 12 from matching inside 123.
            Assert.Contains($"/Home/Shop?filter=2&amp;subCategoryId={sub}\">", page);
        }

        [Fact]
        public void HomePageShowsActiveAdsInBothColumns()
        {
            string ad = Site.Unique("ad"), off = Site.Unique("offad");
            Site.Insert("Ads", new { Title = ad, IsActive = true, AdCategory = 0, CreatedAt = DateTime.Now });
            Site.Insert("Ads", new { Title = off, IsActive = false, AdCategory = 0, CreatedAt = DateTime.Now });
            var page = new Browser().Get("/");
            // The active ad must appear between the left-ads marker and the Blogs heading, which
            // is one column, and again after class="ads", which is the other. The inactive ad must
            // appear nowhere.
            Assert.Contains(ad, page.Substring(page.IndexOf("left-ads"), page.IndexOf("<h2>Blogs") - page.IndexOf("left-ads")));
            Assert.Contains(ad, page.Substring(page.IndexOf("class=\"ads\"")));
            Assert.DoesNotContain(off, page);
        }

        [Fact]
        public void HomePageSplitsActiveVendorsByLevel()
        {
            string star = Site.Unique("star"), plain = Site.Unique("plain"), gone = Site.Unique("gone");
            var starId = Site.AddUser(star, 1);
            // AddUser writes Level 0, so this vendor is lifted to level 1 by a direct update. A
            // level-1 vendor must render between the Titanium and Featured headings, and a level-0
            // vendor after Featured.
            Site.Scalar("UPDATE \"dbo\".\"AspNetUsers\" SET \"Level\" = 1 WHERE \"Id\" = @p0", starId);
            var plainId = Site.AddUser(plain, 1);
            Site.AddUser(gone, 1, active: false);
            var page = new Browser().Get("/");
            int titanium = page.IndexOf("Titanium agencies"), featured = page.IndexOf("Featured agencies");
            Assert.InRange(page.IndexOf($"vendorId={starId}\">Name {star}"), titanium, featured);
            Assert.True(page.IndexOf($"vendorId={plainId}\">Name {plain}") > featured);
            Assert.DoesNotContain(gone, page);
        }

        [Fact]
        public void ShopFiltersReturnOnlyTheirMatches()
        {
            // v owns a, b and c, and w owns d. Only a contains key, since b, c and d get their own
            // Unique suffixes.
            string v = Site.AddUser(Site.Unique("v"), 1), w = Site.AddUser(Site.Unique("w"), 1), key = Site.Unique("key");
            string a = "A" + key, b = Site.Unique("B"), c = Site.Unique("C"), d = Site.Unique("D");
            // Prices are a 1500, b 500, c 1500 (inactive) and d 700.
            var offerA = ShopData.Offer(v, a, 1500);
            ShopData.Offer(v, b, 500);
            ShopData.Offer(v, c, 1500, active: false);
            ShopData.Offer(w, d, 700);
            var browser = new Browser();
            // Only fetches the shop with the query and checks that each of the four names appears
            // exactly when it is in names. The failure message names the query and the offer that
            // broke this. c is in no expected set, so every call also checks that inactive offers
            // stay hidden.
            string Only(string query, params string[] names)
            {
                var page = browser.Get("/Home/Shop" + query);
                foreach (var n in new[] { a, b, c, d }) Assert.True(names.Contains(n) == page.Contains(n), query + " " + n);
                return page;
            }
            Assert.Contains($"<option value=\"{v}\">", Only("", a, b, d));
            Only($"?filter=1&categoryId={offerA.Cat}", a);
            Only($"?filter=2&subCategoryId={offerA.Sub}", a);
            // The range 600–1500 keeps a (1499/1500) and d (699/700) and drops b (499/500),
            // whichever of the two prices the filter reads.
            Only("?filter=3&minimumPrice=600&maximumPrice=1500", a, d);
            // The vendor filter marks v as selected in the dropdown and keeps only v's active
            // offers.
            Assert.Contains($"<option value=\"{v}\" selected=\"selected\">", Only($"?filter=4&vendorId={v}", a, b));
            // Filters 5 and 6 take no parameters; the expected sets split the active offers into a
            // alone, and b with d.
            Only("?filter=5", a);
            Only("?filter=6", b, d);
            Only("?filter=7&search_product=" + key, a);
            // Filter 9 shows all three active offers, the same set as no filter.
            Only("?filter=9", a, b, d);
        }

        [Fact]
        public void PriceRangePostLeadsToFilteredShop()
        {
            var b = new Browser();
            // A null form page means no antiforgery token is sent. The Browser doesn't follow
            // redirects, so Location holds the target the action built from the two bounds.
            b.Post("/Home/Shop", null, ("minimum", "4300"), ("maximum", "4350"));
            Assert.Equal("/Home/Shop?filter=3&minimumPrice=4300&maximumPrice=4350", b.Location);
        }

        [Fact]
        public void VendorSearchLeadsToTheVendorsOffers()
        {
            var v = Site.AddUser(Site.Unique("v"), 1);
            var b = new Browser();
            // The vendor id travels in a form field named sub.Id.
            b.Post("/Home/VendorSearch", null, ("sub.Id", v));
            Assert.Equal("/Home/Shop?filter=4&vendorId=" + v, b.Location);
        }

        [Fact]
        public void NameSearchLeadsToMatchingOffers()
        {
            var key = Site.Unique("key");
            var b = new Browser();
            b.Post("/Home/Search", null, ("search_product", key));
            Assert.Equal("/Home/Shop?filter=7&search_product=" + key, b.Location);
        }

        [Fact]
        public void VendorFilterListsActiveVendorsOnly()
        {
            string on = Site.Unique("on"), off = Site.Unique("off");
            var id = Site.AddUser(on, 1);
            Site.AddUser(off, 1, active: false);
            Site.AddUser(Site.Unique("cust"), 2);
            // The route id preselects that vendor in the dropdown. The inactive vendor is left
            // out, and the form posts to VendorSearch.
            var page = new Browser().Get("/Home/MyVendors/" + id);
            Assert.Contains($"<option value=\"{id}\" selected=\"selected\">Name {on}</option>", page);
            Assert.DoesNotContain(off, page);
            Assert.Contains("action=\"/Home/VendorSearch\"", page);
        }

        [Fact]
        public void RatingIsTheVendorsMeanOrNotRated()
        {
            string v = Site.AddUser(Site.Unique("v"), 1), w = Site.AddUser(Site.Unique("w"), 1);
            var offer = ShopData.Offer(v, "o", 10).Id;
            // Ratings 4, 5 and 5 average 14/3 ≈ 4.667, shown rounded to one decimal as 4.7. The
            // page is reached through an offer id and shows that offer's vendor's rating.
            foreach (var r in new[] { 4, 5, 5 }) Site.Insert("VendorRatings", new { VendorId = v, Rating = r, CreatedAt = DateTime.Now });
            Assert.Contains("Rating: 4.7", new Browser().Get("/Home/PartialRating/" + offer));
            // w has no VendorRatings rows, so its offer shows the Not Rated text.
            Assert.Contains("Rating: Not Rated", new Browser().Get("/Home/PartialRating/" + ShopData.Offer(w, "o", 10).Id));
        }

        [Fact]
        public void AboutUsAndGeneralPagesShow()
        {
            Assert.Contains("<h2>About us</h2>", new Browser().Get("/Home/AboutUs"));
            // The General pages are fetched in a signed-in customer's browser. Each listed page
            // must be linked from the index and answer 200, so a redirect would fail the check.
            var b = Site.SignIn(Site.AddUserName(2));
            var index = b.Get("/General");
            foreach (var p in new[] { "TAC", "Restriction", "Warranty", "Limitation", "Definition", "PaymentTerm", "UseOfInformation", "PrivacyPolicy" })
            {
                Assert.Contains($"href=\"/General/{p}\"", index);
                var page = b.Get("/General/" + p);
                Assert.Equal(200, (int)b.Last.StatusCode);
                Assert.Contains("All terms and policies", page);
            }
        }

        [Fact]
        public void CroneJobCountsDownAndExpiresAtZero()
        {
            var v = Site.AddUser(Site.Unique("v"), 1);
            var package = Site.Insert("Packages", new { Name = "p", Price = 1, IsActive = true, IsLimited = false, AdLimit = false, ShowToAll = true, CreatedAt = DateTime.Now });
            // Row adds a VendorPackages row for v with a status and an optional InvoiceValidity,
            // and returns its Id.
            int Row(int status, int? validity) => (int)Site.Insert("VendorPackages",
                new { UserId = v, PackageId = package, Status = status, IsPaid = false, InvoiceValidity = validity });
            // The five cases are status 1 with validity 1, 3, null or 0, and status 0 with
            // validity 1.
            int one = Row(1, 1), three = Row(1, 3), none = Row(1, null), zero = Row(1, 0), pending = Row(0, 1);
            // One GET runs the job, and the asserts pin its effect on each row. Status 1 with
            // validity 1 drops to 0 and turns status 2, and validity 3 drops to 2 and stays status
            // 1. A null validity stays null with status 1, and validity 0 turns status 2. The
            // status-0 row is untouched.
            new Browser().Get("/General/CroneJob");
            Assert.Equal((2, 0), ((int)Site.Col("VendorPackages", "Status", one), (int)Site.Col("VendorPackages", "InvoiceValidity", one)));
            Assert.Equal((1, 2), ((int)Site.Col("VendorPackages", "Status", three), (int)Site.Col("VendorPackages", "InvoiceValidity", three)));
            Assert.Equal(1, Site.Col("VendorPackages", "Status", none));
            Assert.Equal(DBNull.Value, Site.Col("VendorPackages", "InvoiceValidity", none));
            Assert.Equal(2, Site.Col("VendorPackages", "Status", zero));
            Assert.Equal((0, 1), ((int)Site.Col("VendorPackages", "Status", pending), (int)Site.Col("VendorPackages", "InvoiceValidity", pending)));
        }
    }
}
