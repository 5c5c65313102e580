/*
 * Exercises the shop from both sides: customers add offers to a cart, check out, and follow,
 * cancel or rate their requests, while vendors approve or reject requests on their own offers and
 * ask for a custom package. Stock moves with the requests: adding to the cart lowers the offer's
 * ItemLeft, and removing a line, cancelling or rejecting a request raises it again by that
 * quantity. Checkout turns each cart line into an OfferMetas row with IsActive 2, stores an admin
 * notification per line and pushes a message over the /signalr/poll feed. Actions on a request are
 * also tried from a second signed-in browser, which must get 404, and GETs to the changing actions
 * are shown to leave the data as it was.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace DRAMELIA.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// A static readonly initializer runs once, so this vendor is created on the class's first
        /// use and shared by every test in it; tests that act as a vendor sign their own one in
        /// instead.
        /// </summary>
        static readonly string Vendor = Site.AddUser(Site.Unique("v"), 1);

        [Fact]
        public void AddToCartTakesStock()
        {
            var (me, b) = Site.SignedIn(2);
            var offer = ShopData.Offer(Vendor, Site.Unique("o"), 300, left: 5).Id;
            // The shop page must render the new offer in a field named offer_id, the name
            // AddToCart reads.
            Assert.Contains($"name=\"offer_id\" value=\"{offer}\"", b.Get("/Home/Shop"));
            b.Post("/Home/AddToCart", null, ("offer_id", offer.ToString()), ("offer_quantity", "2"));
            Assert.Equal("/Carts", b.Location);
            // Stock of 5 less the 2 ordered leaves 3. The cart line holds the unit price 300, not
            // 2 × 300.
            Assert.Equal(3, Site.Col("Offers", "ItemLeft", offer));
            Assert.Equal(300, Site.Scalar("SELECT \"Price\" FROM \"dbo\".\"Carts\" WHERE \"UserId\" = @p0 AND \"OfferId\" = @p1 AND \"Quantity\" = 2", me, offer));
        }

        [Fact]
        public void AddToCartRefusesBadQuantityOrOffer()
        {
            var (me, b) = Site.SignedIn(2);
            var offer = ShopData.Offer(Vendor, Site.Unique("o"), 300, left: 5).Id;
            // Each case must get 400: 6 exceeds the 5 left, 0 and -1 are not positive quantities,
            // and offer 0 does not exist.
            foreach (var (id, q) in new[] { (offer, "6"), (offer, "0"), (offer, "-1"), (0, "1") })
            {
                b.Post("/Home/AddToCart", null, ("offer_id", id.ToString()), ("offer_quantity", q));
                Assert.Equal(400, (int)b.Last.StatusCode);
            }
            // After the four refusals, stock is still 5 and the user has no cart line.
            Assert.Equal(5, Site.Col("Offers", "ItemLeft", offer));
            Assert.Equal(0L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Carts\" WHERE \"UserId\" = @p0", me));
        }

        [Fact]
        public void CartListsOwnLinesWithSummary()
        {
            var (me, b) = Site.SignedIn(2);
            string x = Site.Unique("x"), y = Site.Unique("y"), other = Site.Unique("other");
            // Two lines give 2 × 100 + 3 × 50 = 350 for the price, 2 offers, and 2 + 3 = 5 items,
            // which the summary must show.
            foreach (var (name, q, price) in new[] { (x, 2, 100), (y, 3, 50) })
                b.Post("/Home/AddToCart", null, ("offer_id", ShopData.Offer(Vendor, name, price).Id.ToString()), ("offer_quantity", q.ToString()));
            // A line added by another customer must not appear in this cart.
            Site.SignedIn(2).B.Post("/Home/AddToCart", null, ("offer_id", ShopData.Offer(Vendor, other, 7).Id.ToString()), ("offer_quantity", "1"));
            var page = b.Get("/Carts");
            Assert.Contains(x, page);
            Assert.Contains(y, page);
            Assert.DoesNotContain(other, page);
            Assert.Contains("<dd id=\"Price\">350</dd>", page);
            Assert.Contains("<dd id=\"TotalOffer\">2</dd>", page);
            Assert.Contains("<dd id=\"TotalProduct\">5</dd>", page);
            Assert.Contains("action=\"/Home/Checkout\"", page);
            // Signed-out visitors to the cart or its order summary are sent to the login page.
            var nobody = new Browser();
            foreach (var u in new[] { "/Carts", "/Carts/OrderSummary" })
            {
                nobody.Get(u);
                Assert.Equal("/Account/Login", nobody.Location);
            }
        }

        [Fact]
        public void RemoveCartReturnsStockToItsOwnerOnly()
        {
            var (me, b) = Site.SignedIn(2);
            var offer = ShopData.Offer(Vendor, "o", 10, left: 5).Id;
            b.Post("/Home/AddToCart", null, ("offer_id", offer.ToString()), ("offer_quantity", "2"));
            var line = (int)Site.Scalar("SELECT \"Id\" FROM \"dbo\".\"Carts\" WHERE \"UserId\" = @p0", me);
            var other = Site.SignedIn(2).B;
            // Another customer's remove attempt and a plain GET by the owner both leave stock at 3
            // (5 less the 2 in the cart). Only the owner's pressed button returns it to 5 and
            // deletes the line.
            other.Post("/Carts/RemoveCart/" + line, other.Get("/Account/Login"));
            b.Get("/Carts/RemoveCart/" + line);
            Assert.Equal(3, Site.Col("Offers", "ItemLeft", offer));
            b.Press("/Carts/RemoveCart/" + line, "/Carts");
            Assert.Equal("/Carts", b.Location);
            Assert.Equal(5, Site.Col("Offers", "ItemLeft", offer));
            Assert.Null(Site.Col("Carts", "Id", line));
        }

        [Fact]
        public void CheckoutTurnsLinesIntoRequestsAndNotifiesAdmins()
        {
            var (me, b) = Site.SignedIn(2);
            int o1 = ShopData.Offer(Vendor, "o", 10).Id, o2 = ShopData.Offer(Vendor, "o", 20).Id;
            b.Post("/Home/AddToCart", null, ("offer_id", o1.ToString()), ("offer_quantity", "1"));
            b.Post("/Home/AddToCart", null, ("offer_id", o2.ToString()), ("offer_quantity", "3"));
            // The feed's "last" marker is read before checkout, so polling since it afterwards
            // returns only messages produced by the checkout.
            var last = Regex.Match(b.Get("/signalr/poll"), "\"last\":(\\d+)").Groups[1].Value;
            // A GET to Checkout alone must leave both cart lines in place.
            b.Get("/Home/Checkout");
            Assert.Equal(2L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Carts\" WHERE \"UserId\" = @p0", me));
            b.Press("/Home/Checkout", "/Carts");
            Assert.Equal("/Home/OrderStatus?status=pending", b.Location);
            Assert.Equal(0L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Carts\" WHERE \"UserId\" = @p0", me));
            // The two lines become requests totalling 1 + 3 = 4 items, with IsActive 2 and Paid
            // false, and each line stores its own admin notification.
            Assert.Equal(4L, Site.Scalar("SELECT sum(\"Quantity\") FROM \"dbo\".\"OfferMetas\" WHERE \"UserId\" = @p0 AND \"IsActive\" = 2 AND NOT \"Paid\"", me));
            Assert.Equal(2L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Notifications\" WHERE \"User\" = @p0 AND \"Notification\" = 1 AND \"Type\" = 0 AND \"Url\" = '/Admin/OfferMetas?status=2'", me));
            // The newest notification's Id and the unread count are read after checkout because
            // the pushed message embeds both; the message checked is the last one the poll
            // returns.
            var id = Site.Scalar("SELECT max(\"Id\") FROM \"dbo\".\"Notifications\" WHERE \"User\" = @p0", me);
            var unread = Site.Scalar("SELECT count(*) FROM \"dbo\".\"Notifications\" WHERE \"ReadAt\" IS NULL");
            var m = JsonDocument.Parse(b.Get("/signalr/poll?since=" + last)).RootElement.GetProperty("messages").EnumerateArray().Last();
            Assert.Equal("notificationHub onNewNotification", m.GetProperty("hub").GetString() + " " + m.GetProperty("method").GetString());
            // The arguments are compared as raw JSON: the title, the ReadNotification link for
            // that Id, the unread count as a string, and a trailing 8.
            Assert.Equal($"[\"Customer Requested For Offer\",\"/Admin/Admin/ReadNotification?id={id}&url=/Admin/OfferMetas?status=2\",\"{unread}\",8]",
                m.GetProperty("args").GetRawText());
        }

        [Fact]
        public void OrderStatusListsOwnRequestsInThatStatus()
        {
            var (me, b) = Site.SignedIn(2);
            string p = Site.Unique("p"), a = Site.Unique("a");
            // A request with IsActive 2 is listed under pending and one with 0 under status=0.
            // Another customer's request, named with the same prefix, must not show.
            ShopData.Meta(ShopData.Offer(Vendor, p, 10).Id, me, 2);
            ShopData.Meta(ShopData.Offer(Vendor, a, 10).Id, me, 0);
            ShopData.Meta(ShopData.Offer(Vendor, p + "x", 10).Id, Site.AddUser(Site.Unique("c"), 2), 2);
            var page = b.Get("/Home/OrderStatus?status=pending");
            Assert.Contains("Pending Approval", page);
            Assert.Contains(p, page);
            Assert.DoesNotContain(a, page);
            Assert.DoesNotContain(p + "x", page);
            Assert.Contains(a, b.Get("/Home/OrderStatus?status=0"));
        }

        [Fact]
        public void RequestDetailShowsTheRequest()
        {
            var (me, b) = Site.SignedIn(2);
            var name = Site.Unique("o");
            // The pending list links to the detail page, which shows the offer's name and the
            // quantity of 7; another customer gets 404 for the same page.
            var meta = ShopData.Meta(ShopData.Offer(Vendor, name, 10).Id, me, 2, quantity: 7);
            Assert.Contains($"href=\"/Home/RequestDetail/{meta}\"", b.Get("/Home/OrderStatus?status=pending"));
            var page = b.Get("/Home/RequestDetail/" + meta);
            Assert.Contains($"<h2>Request {meta}</h2>", page);
            Assert.Contains($"<dd>{name}</dd>", page);
            Assert.Contains("<dd>7</dd>", page);
            var other = Site.SignedIn(2).B;
            other.Get("/Home/RequestDetail/" + meta);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.Last.StatusCode);
        }

        [Fact]
        public void CancelRequestRejectsReturnsStockAndNotifies()
        {
            var (me, b) = Site.SignedIn(2);
            var offer = ShopData.Offer(Vendor, "o", 10, left: 5).Id;
            var meta = ShopData.Meta(offer, me, 2, quantity: 2);
            var other = Site.SignedIn(2).B;
            // Another customer's cancel gets 404, and a plain GET by the owner leaves the request
            // pending at IsActive 2.
            other.Post("/Home/CancelRequest/" + meta, other.Get("/Account/Login"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.Last.StatusCode);
            b.Get("/Home/CancelRequest/" + meta);
            Assert.Equal(2, Site.Col("OfferMetas", "IsActive", meta));
            // This page is fetched while the request is still pending and is reused below; posting
            // the cancel again from it gets 404 once the request is no longer pending.
            var page = b.Get("/Home/OrderStatus?status=pending");
            b.Press("/Home/CancelRequest/" + meta, "/Home/OrderStatus?status=pending");
            Assert.Equal("/Home/OrderStatus?status=rejected", b.Location);
            b.Post("/Home/CancelRequest/" + meta, page);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, b.Last.StatusCode);
            // The request moves to IsActive 3, stock rises from 5 to 5 + 2 = 7, and one
            // notification of kind 9 is stored for this customer.
            Assert.Equal(3, Site.Col("OfferMetas", "IsActive", meta));
            Assert.Equal(7, Site.Col("Offers", "ItemLeft", offer));
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Notifications\" WHERE \"User\" = @p0 AND \"Notification\" = 9", me));
        }

        [Fact]
        public void AddRatingRatesTheRequestAndTheVendor()
        {
            var (me, b) = Site.SignedIn(2);
            var meta = ShopData.Meta(ShopData.Offer(Vendor, "o", 10).Id, me, 0);
            // A request with IsActive 0 is listed under approved with a rating form.
            Assert.Contains($"action=\"/Home/AddRating/{meta}\"", b.Get("/Home/OrderStatus?status=approved"));
            var review = Site.Unique("good");
            b.Post("/Home/AddRating/" + meta, null, ("rating", "4"), ("review", review));
            Assert.Equal("/Home/OrderStatus?status=approved", b.Location);
            Assert.Equal(4, Site.Col("OfferMetas", "Rating", meta));
            Assert.Equal(review, Site.Col("OfferMetas", "Review", meta));
            // The same rating and review are also stored in VendorRatings against the offer's
            // vendor and this customer.
            Assert.Equal(4, Site.Scalar("SELECT \"Rating\" FROM \"dbo\".\"VendorRatings\" WHERE \"Review\" = @p0 AND \"VendorId\" = @p1 AND \"UserId\" = @p2", review, Vendor, me));
            var mine = ShopData.Meta(ShopData.Offer(Vendor, "o", 10).Id, me, 0);
            // A rating of 9 on another of the customer's own requests is refused with 400.
            b.Post("/Home/AddRating/" + mine, null, ("rating", "9"), ("review", review));
            Assert.Equal(400, (int)b.Last.StatusCode);
            var other = Site.SignedIn(2).B;
            other.Post("/Home/AddRating/" + meta, null, ("rating", "1"), ("review", "bad"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.Last.StatusCode);
            // Another customer's rating attempt gets 404 and leaves the stored rating at 4. Only
            // one vendor rating exists for this customer, because neither refused post added one.
            Assert.Equal(4, Site.Col("OfferMetas", "Rating", meta));
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"VendorRatings\" WHERE \"UserId\" = @p0", me));
        }

        [Fact]
        public void CustomerRequestListsRequestsOnOwnOffersByStatus()
        {
            var (v, b) = Site.SignedIn(1);
            string mine = Site.Unique("mine"), done = Site.Unique("done"), other = Site.Unique("other");
            var customer = Site.AddUser(Site.Unique("c"), 2);
            var meta = ShopData.Meta(ShopData.Offer(v, mine, 10).Id, customer, 2);
            ShopData.Meta(ShopData.Offer(v, done, 10).Id, customer, 0);
            ShopData.Meta(ShopData.Offer(Vendor, other, 10).Id, customer, 2);
            // The vendor sees only pending requests on their own offers, each with approve and
            // reject forms.
            var page = b.Get("/Home/CustomerRequest?status=pending");
            Assert.Contains(mine, page);
            Assert.DoesNotContain(done, page);
            Assert.DoesNotContain(other, page);
            Assert.Contains($"action=\"/Home/ApproveCustomerRequest/{meta}\"", page);
            Assert.Contains($"action=\"/Home/RejectCustomerRequest/{meta}\"", page);
        }

        [Fact]
        public void ApproveCustomerRequestMarksItPaidWithToken()
        {
            var (v, b) = Site.SignedIn(1);
            var meta = ShopData.Meta(ShopData.Offer(v, "o", 10).Id, Site.AddUser(Site.Unique("c"), 2), 2);
            var other = Site.SignedIn(1).B;
            // Another vendor gets 404, and a plain GET by the owner leaves the request at IsActive
            // 2.
            other.Post("/Home/ApproveCustomerRequest/" + meta, other.Get("/Account/Login"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.Last.StatusCode);
            b.Get("/Home/ApproveCustomerRequest/" + meta);
            Assert.Equal(2, Site.Col("OfferMetas", "IsActive", meta));
            b.Press("/Home/ApproveCustomerRequest/" + meta, "/Home/CustomerRequest?status=pending");
            Assert.Equal("/Home/CustomerRequest?status=approved", b.Location);
            // Approval moves the request to IsActive 0 and marks it paid.
            Assert.Equal((0, true), ((int)Site.Col("OfferMetas", "IsActive", meta), (bool)Site.Col("OfferMetas", "Paid", meta)));
            var token = (string)Site.Col("OfferMetas", "Token", meta);
            // The stored token must parse as a Guid, and the approved list shows it along with the
            // confirmation.
            Assert.True(Guid.TryParse(token, out _));
            var page = b.Get(b.Location);
            Assert.Contains("Request approved.", page);
            Assert.Contains(token, page);
        }

        [Fact]
        public void RejectCustomerRequestReturnsStock()
        {
            var (v, b) = Site.SignedIn(1);
            var offer = ShopData.Offer(v, "o", 10, left: 1).Id;
            // One item left plus the rejected quantity of 4 must give 5 afterwards.
            var meta = ShopData.Meta(offer, Site.AddUser(Site.Unique("c"), 2), 2, quantity: 4);
            var other = Site.SignedIn(1).B;
            other.Post("/Home/RejectCustomerRequest/" + meta, other.Get("/Account/Login"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.Last.StatusCode);
            var page = b.Get("/Home/CustomerRequest?status=pending");
            b.Press("/Home/RejectCustomerRequest/" + meta, "/Home/CustomerRequest?status=pending");
            Assert.Equal("/Home/CustomerRequest?status=rejected", b.Location);
            // Rejection sets IsActive 3 and leaves Paid false; the confirmation is shown on the
            // redirected list.
            Assert.Equal((3, false), ((int)Site.Col("OfferMetas", "IsActive", meta), (bool)Site.Col("OfferMetas", "Paid", meta)));
            Assert.Contains("Request rejected.", b.Get(b.Location));
            // Posting again from the page loaded while the request was pending gets 404 once it
            // has been rejected.
            b.Post("/Home/RejectCustomerRequest/" + meta, page);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, b.Last.StatusCode);
            Assert.Equal(5, Site.Col("Offers", "ItemLeft", offer));
        }

        [Fact]
        public void PackageRequestFromMyAccountStoresItAndNotifies()
        {
            var (v, b) = Site.SignedIn(1);
            var title = Site.Unique("custom");
            // The form is posted from MyAccount with an empty MaxAdLimit, which is accepted; the
            // stored row keeps the offer limit of 9, IsLimited and 30 days.
            b.Post("/Home/PackageRequest", b.Get("/Home/MyAccount"), ("Title", title), ("IsLimited", "true"), ("MaxOfferLimit", "9"),
                ("AdLimit", "false"), ("MaxAdLimit", ""), ("Days", "30"));
            Assert.Equal("/Home/MyAccount", b.Location);
            Assert.Equal(9, Site.Scalar("SELECT \"MaxOfferLimit\" FROM \"dbo\".\"PackageRequests\" WHERE \"Title\" = @p0 AND \"UserId\" = @p1 AND \"IsLimited\" AND \"Days\" = 30", title, v));
            // One kind-3 notification pointing at /Admin/PackageRequests is stored, the kind the
            // admin notification tests render.
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM \"dbo\".\"Notifications\" WHERE \"User\" = @p0 AND \"Notification\" = 3 AND \"Url\" = '/Admin/PackageRequests'", v));
        }

        [Fact]
        public void MyAccountShowsItsMessagesOnce()
        {
            var (v, b) = Site.SignedIn(1);
            var page = b.Get("/Home/MyAccount");
            Assert.Contains("action=\"/Home/PackageRequest\"", page);
            // IsLimited is sent as a hidden "false" by default, and the first load shows no alert.
            Assert.Contains("name=\"IsLimited\" type=\"hidden\" value=\"false\"", page);
            Assert.DoesNotContain("class=\"alert", page);
            b.Post("/Home/PackageRequest", page, ("Title", "t"), ("IsLimited", "false"), ("AdLimit", "false"));
            // The confirmation appears on the next MyAccount load.
            Assert.Contains("Your package request has been sent.", b.Get("/Home/MyAccount"));
            // Without an active package, the ad pages send the vendor back to MyAccount. That load
            // shows the no-package alert in place of the earlier confirmation, and the load after
            // it shows no alert at all.
            b.Get("/AdManagement/Index");
            Assert.Equal("/Home/MyAccount", b.Location);
            page = b.Get("/Home/MyAccount");
            Assert.Contains("You don&#39;t have any active package", page);
            Assert.DoesNotContain("package request has been sent", page);
            Assert.DoesNotContain("class=\"alert", b.Get("/Home/MyAccount"));
            // A customer's MyAccount has no package-request form.
            Assert.DoesNotContain("PackageRequest", Site.SignedIn(2).B.Get("/Home/MyAccount"));
        }

        [Fact]
        public void MyProfileShowsOwnDetails()
        {
            var name = Site.Unique("me");
            Site.AddUser(name, 2);
            var page = Site.SignIn(name).Get("/Home/MyProfile");
            Assert.Contains($"<dd>Name {name}</dd>", page);
            Assert.Contains($"<dd>{name}@test.example</dd>", page);
            Assert.Contains("<dd>Customer</dd>", page);
        }

        [Fact]
        public void SignedOutVisitorIsSentToLogin()
        {
            var b = new Browser();
            // Each page redirects a signed-out visitor to the login page.
            foreach (var path in new[] { "MyAccount", "MyProfile", "OrderStatus?status=pending", "RequestDetail/1",
                "CustomerRequest?status=pending" })
            {
                b.Get("/Home/" + path);
                Assert.Equal("/Account/Login", b.Location);
            }
            var token = b.Get("/Account/Login");
            foreach (var path in new[] { "AddToCart", "AddRating/1", "Checkout", "CancelRequest/1", "ApproveCustomerRequest/1", "RejectCustomerRequest/1" })
            {
                // One set of fields serves every posted action, and the sign-in check must
                // redirect each one to the login page.
                b.Post("/Home/" + path, token, ("offer_id", "1"), ("offer_quantity", "1"), ("rating", "1"));
                Assert.Equal("/Account/Login", b.Location);
            }
        }
    }
}
