/*
 * Tests the Tours pages against their own database. Ins, Tour and Hotel write rows directly, a
 * Browser drives the pages, and Q reads values back to check stock and stored bookings. Most
 * refusals redirect, so tests assert the Location and then fetch it to find the message shown
 * there. Lists are paged, so FindPage walks pages until a row shows. The contact test captures the
 * site's mail with a one-message SMTP server on loopback port 2525.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace DRAMELIA.Tests
{
    // The Tours area (/Tours/Home/...) on the tours database "valnovel".
    public class ToursTests
    {
        static object Q(string sql, params object[] args) => Site.Scalar("valnovel", sql, args);

        // Inserts a row (a row of only an Id when no values are given) into the tours database; returns its Id.
        static int Ins(string table, object values = null) => (int)(values == null
            ? Q($"INSERT INTO \"dbo\".\"{table}\" DEFAULT VALUES RETURNING \"Id\"")
            : Site.Insert(table, values, "valnovel"));

        /// <summary>
        /// FlightTickets holds the seats left, and bookings lower it: 10 becomes 7 after the
        /// 3-person booking below. Price defaults to 10 and category to 0.
        /// </summary>
        static int Tour(string title, decimal price = 10, int category = 0, int seats = 10) =>
            Ins("ToursPackages", new { Title = title, CreatedAt = DateTime.Now, TourPrice = price, Category = category, FlightTickets = seats });

        /// <summary>
        /// ToursPackages_Id links the hotel to its tour. Rooms default to 5, and bookings lower
        /// AvailableRooms.
        /// </summary>
        static int Hotel(int tour, string name, int rooms = 5) =>
            Ins("Hotels", new { Name = name, AvailableRooms = rooms, ToursPackages_Id = tour });

        // Walks the pages of a paged list until one holds the text (or there is no next page).
        static string FindPage(Browser b, string path, string text)
        {
            // Pages start at 1, and page is appended with & when the path already has a query,
            // otherwise with ?. The last page fetched is returned even when it lacks the text, so
            // the caller's assert fails on it.
            for (int i = 1; ; i++)
            {
                var page = b.Get(path + (path.Contains('?') ? "&" : "?") + "page=" + i);
                if (page.Contains(text) || !page.Contains(">Next<")) return page;
            }
        }

        // A one-message SMTP server on the host and port that Web.config names; returns what the client sent.
        static async Task<string> Smtp(TcpListener listener)
        {
            // Accepts a single connection, so the listener must already be started when the site
            // connects.
            using var client = await listener.AcceptTcpClientAsync();
            using var s = client.GetStream();
            var r = new StreamReader(s);
            var w = new StreamWriter(s) { AutoFlush = true, NewLine = "\r\n" };
            var all = new StringBuilder();
            bool data = false;
            string line;
            // The 220 greeting goes first, because an SMTP client waits for it before sending
            // commands.
            await w.WriteLineAsync("220 test");
            // Every line, commands and body alike, is kept. DATA switches to body mode until the
            // lone "." line, and QUIT ends the session. Any other command gets 250. The loop also
            // ends when the client closes the stream.
            while ((line = await r.ReadLineAsync()) != null)
            {
                all.AppendLine(line);
                if (data) { if (line == ".") { data = false; await w.WriteLineAsync("250 ok"); } }
                else if (line.StartsWith("DATA")) { data = true; await w.WriteLineAsync("354 go"); }
                else if (line.StartsWith("QUIT")) { await w.WriteLineAsync("221 bye"); break; }
                else await w.WriteLineAsync("250 ok");
            }
            return all.ToString();
        }

        /// <summary>
        /// Flight builds the fields of a flight booking. Dates are read as dd/MM/yyyy, so
        /// 01/02/2030 is stored as 1 February 2030. TotalPeople 2 plus Child 1 makes 3 people, as
        /// the stored row and the seat count show.
        /// </summary>
        static (string, string)[] Flight(int tour, string pay, string people, string date) => new[] { ("TourId", tour.ToString()),
            ("PaymentMethod", pay), ("TotalPeople", people), ("IsChlid", "true"), ("Child", "1"), ("ReservationDate", date),
            ("InvoiceEmail", "fly@test.example"), ("GrandTotal", "99.50") };

        /// <summary>
        /// Stay builds the fields of a hotel booking; TotalPeople 2 with Child 1 is stored as
        /// PeopleCount 3.
        /// </summary>
        static (string, string)[] Stay(int tour, int hotel, string pay, string rooms, string checkIn, string checkOut) => new[] {
            ("TourId", tour.ToString()), ("HotelId", hotel.ToString()), ("RoomsCount", rooms), ("PaymentMethod", pay),
            ("TotalPeople", "2"), ("IsChlid", "true"), ("Child", "1"), ("CheckInDate", checkIn), ("CheckOutDate", checkOut),
            ("InvoiceEmail", "stay@test.example"), ("GrandTotal", "250") };

        [Fact]
        public void IndexPagesToursAndListsFeaturedAndSpecialTours()
        {
            string title = Site.Unique("tour"), special = Site.Unique("special");
            Tour(title);
            Ins("SpecialTours", new { ToursPackage_Id = Tour(special) });
            // The row holds only an Order, and the page names it by its Id and order, so the exact
            // text matches only this row.
            var featured = Ins("FeaturedTours", new { Order = -1000000 });
            var b = new Browser();
            var page = b.Get("/Tours");
            Assert.Contains($"Featured tour {featured} (order -1000000)", page);
            Assert.Contains(special + "</a>", page);
            // The plain tour may sit on any page of the paged index, so FindPage walks the pages.
            Assert.Contains(title, FindPage(b, "/Tours/Home/Index", title));
        }

        [Fact]
        public void SearchShowsTheIndex()
        {
            var special = Site.Unique("special");
            Ins("SpecialTours", new { ToursPackage_Id = Tour(special) });
            var page = new Browser().Get("/Tours/Home/Search");
            // Search renders the index view, with the Home heading and the special tours.
            Assert.Contains("<h2>Home</h2>", page);
            Assert.Contains(special, page);
        }

        [Fact]
        public void SearchByHotelNameFindsToursPagesByPostAndMatchesNothingOtherwise()
        {
            var hotel = Site.Unique("Hotel");
            // Creates ten tours, hn0 to hn9 in that order, each with a hotel named hotel + " Inn".
            for (int i = 0; i < 10; i++) Hotel(Tour("hn" + i + hotel), hotel + " Inn");
            var b = new Browser();
            // The term is upper case and only the start of the hotel name, so the search ignores
            // case and matches part of a name. Ten results at nine a page leave hn0 alone on page
            // 2.
            var page = b.Post("/Tours/Home/SearchByHotelName", null, ("SearchBar", hotel.ToUpper()));
            Assert.Contains("Search Results For: " + hotel.ToUpper(), page);
            Assert.Contains("hn9" + hotel, page);          // newest first, 9 a page
            Assert.DoesNotContain("hn0" + hotel, page);
            Assert.Contains("<button name=\"page\" value=\"2\"", page);
            // Paging goes through the POSTed page field, the value of the page-2 button.
            page = b.Post("/Tours/Home/SearchByHotelName", null, ("SearchBar", hotel.ToUpper()), ("page", "2"));
            Assert.Contains("hn0" + hotel, page);
            Assert.Contains("Page 2 of 2", page);
            page = b.Post("/Tours/Home/SearchByHotelName", null, ("SearchBar", Site.Unique("nothing")));
            // No result rows means no Flight ticket links on the page.
            Assert.DoesNotContain("Flight ticket</a>", page);
            // A blank search term redirects to /Tours.
            b.Post("/Tours/Home/SearchByHotelName", null, ("SearchBar", " "));
            Assert.Equal("/Tours", b.Location);
        }

        [Fact]
        public void SearchByPriceFindsToursWithHotelsInTheBounds()
        {
            string inside = Site.Unique("in"), noHotel = Site.Unique("nohotel"), above = Site.Unique("above");
            // inside (7654321.5) lies within the 7654321–7654322 bounds, and above (7654330) lies
            // outside. noHotel has the same price as inside but is left out, so only tours with a
            // hotel are found. Empty bounds redirect.
            Hotel(Tour(inside, 7654321.5m), "h");
            Tour(noHotel, 7654321.5m);
            Hotel(Tour(above, 7654330m), "h");
            var b = new Browser();
            var page = b.Post("/Tours/Home/SearchByPrice", null, ("MinPrice", "7654321"), ("MaxPrice", "7654322"));
            Assert.Contains("Search Results For: 7654321 ~ 7654322", page);
            Assert.Contains(inside, page);
            Assert.DoesNotContain(noHotel, page);
            Assert.DoesNotContain(above, page);
            b.Post("/Tours/Home/SearchByPrice", null, ("MinPrice", ""), ("MaxPrice", ""));
            Assert.Equal("/Tours", b.Location);
        }

        [Fact]
        public void SearchByPackageCategoryParsesTheName()
        {
            string religious = Site.Unique("rel"), other = Site.Unique("other");
            Tour(religious, category: 5);
            Tour(other, category: 0);
            // The name Religious selects the category-5 tour and leaves out the category-0 one.
            var page = new Browser().Post("/Tours/Home/SearchByPackageCategory", null, ("PackageCategory", "Religious"));
            Assert.Contains("Search Results For: Religious", page);
            Assert.Contains(religious, page);
            Assert.DoesNotContain(other, page);
        }

        [Fact]
        public void PackageCategoryListsToursOfTheCategory()
        {
            string honeymoon = Site.Unique("honey"), other = Site.Unique("other");
            Tour(honeymoon, category: 4);
            Tour(other, category: 1);
            var b = new Browser();
            // Category 4 by number and Honeymoon by name list the same tour. Without a category
            // the page redirects, and the next page shows a message.
            var page = b.Get("/Tours/Home/PackageCategory?Category=4");
            Assert.Contains(honeymoon, page);
            Assert.DoesNotContain(other, page);
            Assert.Contains(honeymoon, b.Get("/Tours/Home/PackageCategory?Category=Honeymoon"));
            b.Get("/Tours/Home/PackageCategory");
            Assert.Contains("You Need To Pass Category Name ~", b.Get(b.Location));
        }

        [Fact]
        public void OffersListsToursWithOffers()
        {
            string with = Site.Unique("offer"), without = Site.Unique("plain");
            // One TourOffers row gives a count of 1, and a tour with no offers isn't listed.
            Ins("TourOffers", new { ToursPackages_Id = Tour(with) });
            Tour(without);
            var page = new Browser().Get("/Tours/Home/Offers");
            Assert.Contains(with + ": 1 offer(s)", page);
            Assert.DoesNotContain(without, page);
        }

        [Fact]
        public void GalleryAndOfferSubListTheirRows()
        {
            // These rows hold only an Id, and the pages label them by it. The trailing < keeps
            // Image 12 from matching inside Image 123.
            int image = Ins("GalleryImages"), sub = Ins("OfferSubcats");
            Assert.Contains($"Image {image}<", new Browser().Get("/Tours/Home/Gallery"));
            Assert.Contains($"Offer category {sub}<", new Browser().Get("/Tours/Home/Offer_sub"));
        }

        [Fact]
        public void BlogPagesArticlesAndReadArticleShowsOne()
        {
            var title = Site.Unique("article");
            var id = Ins("Articles", new { Title = title, Text = "Some text", CreatedAt = DateTime.Now });
            var b = new Browser();
            // The Blog list is paged, hence FindPage. ReadArticle/0 names no row, so it redirects
            // to a page with a message.
            Assert.Contains(title, FindPage(b, "/Tours/Home/Blog", title));
            Assert.Contains("<p>Some text</p>", b.Get("/Tours/Home/ReadArticle/" + id));
            b.Get("/Tours/Home/ReadArticle/0");
            Assert.Contains("No Blog For Sush Id ~", b.Get(b.Location));
        }

        [Fact]
        public void FilterArticlesFindsByTitleOrTextNewestFirstAndPages()
        {
            var word = Site.Unique("word");
            for (int i = 0; i < 11; i++)
                Ins("Articles", new { Title = "a" + i + (i % 2 == 0 ? word : ""), Text = i % 2 == 0 ? "x" : "has " + word, CreatedAt = DateTime.Now.AddMinutes(i) });
            var b = new Browser();
            var page = b.Get("/Tours/Home/FilterArticles?searchText=" + word);
            // Page 1 shows a count of 10, page 2 the remaining 1 (a0, the oldest); the quotes
            // around the term are HTML-encoded. ">a10" before ">a9" checks newest first.
            Assert.Contains($"10 results result for &quot;{word}&quot;", page);
            Assert.True(page.IndexOf(">a10") < page.IndexOf(">a9"));
            // The next-page link keeps the search text, with its ampersand HTML-encoded.
            Assert.Contains($"href=\"/Tours/Home/FilterArticles?searchText={word}&amp;page=2\"", page);
            page = b.Get($"/Tours/Home/FilterArticles?searchText={word}&page=2");
            Assert.Contains($"1 results result for &quot;{word}&quot;", page);
            Assert.Contains(">a0" + word, page);
        }

        [Fact]
        public void VisaArticleShowsCommentsAndLikesAndRedirectsWithoutOne()
        {
            var title = Site.Unique("visa");
            var id = Ins("Articles", new { Title = title, Text = "Visa text", CreatedAt = DateTime.Now });
            // Two likes on one comment render as "2 like(s)".
            var comment = Ins("ArticleComments", new { Article_Id = id });
            Ins("CommentLikes", new { ArticleComment_Id = comment });
            Ins("CommentLikes", new { ArticleComment_Id = comment });
            var b = new Browser();
            var page = b.Get($"/Tours/Home/Visa_Article?ArticleId={id}&Page=2");
            Assert.Contains($"<h2>{title}</h2>", page);
            Assert.Contains($"Comment {comment}: 2 like(s)", page);
            // The request's Page=2 comes back in the link to the blog list.
            Assert.Contains("href=\"/Tours/Home/Blog?page=2\"", page);
            // Without ArticleId the page redirects to the blog list with a message. With
            // ArticleId=0, which names no row, it redirects to the blog page given by Page.
            b.Get("/Tours/Home/Visa_Article");
            Assert.Equal("/Tours/Home/Blog", b.Location);
            Assert.Contains("You Need To Select An Article First To View It ~", b.Get(b.Location));
            b.Get("/Tours/Home/Visa_Article?ArticleId=0&Page=3");
            Assert.Equal("/Tours/Home/Blog?page=3", b.Location);
        }

        [Fact]
        public async Task ContactSendsTheMailThroughTheConfiguredServer()
        {
            var name = Site.Unique("visitor");
            var b = new Browser();
            var form = new[] { ("Name", name), ("Email", "visitor@test.example"), ("Phone", "123"), ("Message", "Hello") };
            Assert.Contains("name=\"Message\"", b.Get("/Tours/Home/Contact"));
            // The listener is started and Smtp is waiting on accept before the POST, so the site's
            // connection is taken.
            var listener = new TcpListener(IPAddress.Loopback, 2525);
            listener.Start();
            try
            {
                var mail = Smtp(listener);
                b.Post("/Tours/Home/Contact", null, form);
                // The POST redirects back to Contact, and that page shows the outcome message.
                Assert.Equal("/Tours/Home/Contact", b.Location);
                Assert.Contains("Message Sent Successfully", b.Get(b.Location));
                // Waits up to 30 seconds for the transcript; RCPT TO shows the recipient, and the
                // body carries the Name line.
                var sent = await mail.WaitAsync(TimeSpan.FromSeconds(30));
                Assert.Contains("RCPT TO:<site.owner@mail.example>", sent);
                Assert.Contains("Name: " + name, sent);
            }
            finally { listener.Stop(); }
            // After Stop no server listens on the port, so sending fails and the page says so.
            b.Post("/Tours/Home/Contact", null, form);
            Assert.Contains("Fail To Send Your Message , Try Again", b.Get(b.Location));
            // An empty Email gives the required-fields message.
            b.Post("/Tours/Home/Contact", null, ("Name", name), ("Email", ""), ("Phone", "1"), ("Message", "m"));
            Assert.Contains("You Should Fill Out All The Required Fields ~", b.Get(b.Location));
        }

        [Fact]
        public void UmrahZiaratShows()
        {
            Assert.Contains("<h2>Umrah &amp; Ziarat</h2>", new Browser().Get("/Tours/Home/UmrahZiarat"));
        }

        [Fact]
        public void OurPackagesListShowAndRead()
        {
            // OurPackages gets a row of default values and one image linked to it.
            var id = Ins("OurPackages");
            Ins("OurTourPackageImages", new { OurPackages_Id = id });
            var b = new Browser();
            Assert.Contains($"Package {id}<", FindPage(b, "/Tours/Home/Ourpackages", $"Package {id}<"));
            // The regex allows whitespace between the name cell and the next cell, which must read
            // 1, the image count.
            Assert.Matches($"Package {id}</a></td>\\s*<td>1</td>", b.Get("/Tours/Home/ShowOurPackages"));
            Assert.Contains($"<h2>Package {id}</h2>", b.Get("/Tours/Home/ReadOurPackage/" + id));
            // Id 0 names no package, so the page redirects to one with a message.
            b.Get("/Tours/Home/ReadOurPackage/0");
            Assert.Contains("No OurPackage For Sush Id ~", b.Get(b.Location));
        }

        [Fact]
        public void ReadSpecialShowsTheTourByTourId()
        {
            var title = Site.Unique("special");
            var tour = Tour(title);
            Hotel(tour, "Palm Hotel");
            Ins("SpecialTours", new { ToursPackage_Id = tour });
            // The route id is the tour's Id, not the SpecialTours row's. The hotel shows with its
            // default 5 rooms.
            var page = new Browser().Get("/Tours/Home/ReadSpecial/" + tour);
            Assert.Contains("Special tour: " + title, page);
            Assert.Contains("Palm Hotel (5 rooms)", page);
        }

        [Fact]
        public void FlightTicketBooksSeatsAndCountsThem()
        {
            var tour = Tour(Site.Unique("fly"), seats: 10);
            Ins("StripePaymentKeys");
            // A signed-in customer books; a Cash booking redirects to /Tours with a confirmation.
            var name = Site.AddUserName(2);
            var b = Site.SignIn(name);
            Assert.Contains("Seats booked: 0.", b.Get("/Tours/Home/FlightTicket/" + tour));
            b.Post("/Tours/Home/FlightTicket", null, Flight(tour, "Cash", "2", "01/02/2030"));
            Assert.Equal("/Tours", b.Location);
            Assert.Contains("Your Have Book The Tour Flight Ticket", b.Get(b.Location));
            // 10 seats minus 3 people (2 plus 1 child) leaves 7.
            Assert.Equal(7, Q("SELECT \"FlightTickets\" FROM \"dbo\".\"ToursPackages\" WHERE \"Id\" = @p0", tour));
            // Joining the columns into one string checks them in one query: PeopleCount 3,
            // AdultsCount 2, ChlidCount 1, the date cast to a date, and GrandTotal as posted.
            // UserId IS NOT NULL picks the signed-in booking.
            Assert.Equal("3 2 1 2030-02-01 99.50", Q("SELECT \"PeopleCount\" || ' ' || \"AdultsCount\" || ' ' || \"ChlidCount\" || ' ' || \"ReservationDate\"::date || ' ' || \"GrandTotal\" FROM \"dbo\".\"BookingFlightTickets\" WHERE \"ToursPackage_Id\" = @p0 AND \"UserId\" IS NOT NULL", tour));
            Assert.Contains("Seats booked: 3.", b.Get("/Tours/Home/FlightTicket/" + tour));
        }

        [Fact]
        public void FlightTicketStripeShowsPaymentAndRefusesBadBookings()
        {
            var tour = Tour(Site.Unique("fly"), seats: 3);
            Ins("StripePaymentKeys");
            var b = new Browser();
            // An anonymous Stripe booking answers with a payment page showing the posted total,
            // not a redirect.
            var page = b.Post("/Tours/Home/FlightTicket", null, Flight(tour, "Stripe", "2", "01/02/2030"));
            Assert.Contains("<dt>Grand total</dt><dd>99.50</dd>", page);
            // With 3 seats, 3 people plus 1 child make 4, which is too many, so the post redirects
            // back to the tour's form.
            b.Post("/Tours/Home/FlightTicket", null, Flight(tour, "Cash", "3", "01/02/2030"));
            Assert.Equal("/Tours/Home/FlightTicket/" + tour, b.Location);
            Assert.Contains("Flight Tickets Should Be Less Or Equal To The Available Seats ~", b.Get(b.Location));
            // A yyyy-MM-dd date is refused.
            b.Post("/Tours/Home/FlightTicket", null, Flight(tour, "Cash", "1", "2030-02-01"));
            Assert.Contains("Ivalid Reservation Date ~", b.Get(b.Location));
            // count(*) is bigint, so it is compared with 0L; a boxed long doesn't equal int 0. No
            // rows and 3 seats left show that none of the three posts booked anything.
            Assert.Equal(0L, Q("SELECT count(*) FROM \"dbo\".\"BookingFlightTickets\" WHERE \"ToursPackage_Id\" = @p0", tour));
            Assert.Equal(3, Q("SELECT \"FlightTickets\" FROM \"dbo\".\"ToursPackages\" WHERE \"Id\" = @p0", tour));
        }

        [Fact]
        public void FlightTicketRequestShowsTheBookingToItsUserOnly()
        {
            var tour = Tour(Site.Unique("fly"));
            var name = Site.Unique("cust");
            var user = Site.AddUser(name, 2);
            // Inserts the booking directly for user: 4 people, 3 adults and 1 child.
            var id = Ins("BookingFlightTickets", new { UserId = user, ToursPackage_Id = tour, PaymentMethod = "Cash", PeopleCount = 4,
                AdultsCount = 3, ChlidCount = 1, TotalPeople = 0, OrderDate = DateTime.Now, InvoiceEmail = "req@test.example", GrandTotal = 5m });
            // The owner, signed in, sees the people count with its split.
            Assert.Contains("<dd>4 (3 adults, 1 children)</dd>", Site.SignIn(name).Get("/Tours/Home/FlightTicketRequest/" + id));
            var other = new Browser();
            // An anonymous browser is redirected, and the next page shows the refusal, with the
            // apostrophe HTML-encoded.
            other.Get("/Tours/Home/FlightTicketRequest/" + id);
            Assert.Contains("You Don&#39;t Have The Permssion To View Other Users Flight Tickets Requests ~", other.Get(other.Location));
        }

        [Fact]
        public void HotelBookingBooksRoomsAndStripeShowsPayment()
        {
            var tour = Tour(Site.Unique("stay"));
            var hotel = Hotel(tour, Site.Unique("Hotel"), 5);
            Ins("StripePaymentKeys");
            var b = new Browser();
            // The booking form lists the tour's hotel as an option.
            Assert.Contains($"<option value=\"{hotel}\">", b.Get("/Tours/Home/HotelBooking/" + tour));
            // Stripe answers with a summary showing the dates as typed and the posted total.
            var page = b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Stripe", "2", "01/03/2030", "05/03/2030"));
            Assert.Contains("<dt>Check-out</dt><dd>05/03/2030</dd>", page);
            Assert.Contains("<dt>Grand total</dt><dd>250</dd>", page);
            // The Cash booking takes 2 rooms, so AvailableRooms goes from 5 to 3.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Cash", "2", "01/03/2030", "05/03/2030"));
            Assert.Equal("/Tours", b.Location);
            Assert.Contains("Your Have Book The Hotel", b.Get(b.Location));
            Assert.Equal(3, Q("SELECT \"AvailableRooms\" FROM \"dbo\".\"Hotels\" WHERE \"Id\" = @p0", hotel));
            // The same booking with 1 room and the child fields turned off lowers rooms from 3 to
            // 2.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Cash", "1", "01/04/2030", "05/04/2030")
                .Select(f => f.Item1 == "IsChlid" ? ("IsChlid", "false") : f.Item1 == "Child" ? ("Child", "0") : f).ToArray());
            Assert.Equal(2, Q("SELECT \"AvailableRooms\" FROM \"dbo\".\"Hotels\" WHERE \"Id\" = @p0", hotel));
            // The expected string matches the first cash booking: 2 rooms and 3 people, with
            // 01/03/2030 and 05/03/2030 read as 1 and 5 March.
            Assert.Equal("2 3 2030-03-01 2030-03-05", Q("SELECT \"RoomsCount\" || ' ' || \"PeopleCount\" || ' ' || \"CheckInDate\"::date || ' ' || \"CheckOutDate\"::date FROM \"dbo\".\"BookingHotels\" WHERE \"Hotel_Id\" = @p0 AND \"ToursPackages_Id\" = @p1", hotel, tour));
        }

        [Fact]
        public void HotelBookingRefusesBadRequests()
        {
            var tour = Tour(Site.Unique("stay"));
            // The hotel has a single room.
            var hotel = Hotel(tour, "Small", 1);
            Ins("StripePaymentKeys");
            var b = new Browser();
            // 2 rooms exceed the 1 available, so the post redirects back to the tour's form.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Cash", "2", "01/03/2030", "05/03/2030"));
            Assert.Equal("/Tours/Home/HotelBooking/" + tour, b.Location);
            Assert.Contains("You Book More Rooms Than The Hotel Available Ones ~", b.Get(b.Location));
            // The same check-in and check-out date is refused.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Cash", "1", "05/03/2030", "05/03/2030"));
            Assert.Contains("The CheckIn Date Must Be Before The CheckOut Date ~", b.Get(b.Location));
            // 31/02/2030 is not a date.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "Cash", "1", "31/02/2030", "05/03/2030"));
            Assert.Contains("Invalid CheckIn Date ~", b.Get(b.Location));
            // An empty PaymentMethod gives the required-fields message.
            b.Post("/Tours/Home/HotelBooking", null, Stay(tour, hotel, "", "1", "01/03/2030", "05/03/2030"));
            Assert.Contains("You Should Fill Out All The Required Fields ~", b.Get(b.Location));
            // None of the refused posts stored a booking.
            Assert.Equal(0L, Q("SELECT count(*) FROM \"dbo\".\"BookingHotels\" WHERE \"Hotel_Id\" = @p0", hotel));
            // A tour with no hotels redirects with a message.
            b.Get("/Tours/Home/HotelBooking/" + Tour(Site.Unique("nohotel")));
            Assert.Contains("This Tour Doesn&#39;t Has Any Hotels To Book ~", b.Get(b.Location));
        }

        [Fact]
        public void HotelBookingRequestShowsTheBookingToItsUserOnly()
        {
            var tour = Tour(Site.Unique("stay"));
            var hotel = Hotel(tour, Site.Unique("Hotel"));
            var name = Site.Unique("cust");
            var user = Site.AddUser(name, 2);
            var id = Ins("BookingHotels", new { UserId = user, ToursPackages_Id = tour, Hotel_Id = hotel, RoomsCount = 2, PeopleCount = 3,
                AdultsCount = 2, ChildCount = 1, PaymentMethod = "Cash", InvoiceEmail = "req@test.example", BookingDate = DateTime.Now, GrandTotal = 5m });
            // The owner, signed in, sees the room count of the booking inserted above.
            Assert.Contains("<dt>Rooms</dt><dd>2</dd>", Site.SignIn(name).Get("/Tours/Home/HotelBookingRequest/" + id));
            var other = new Browser();
            // An anonymous browser is redirected, and the next page shows the refusal.
            other.Get("/Tours/Home/HotelBookingRequest/" + id);
            Assert.Contains("You Don&#39;t Have The Permssion To View Other Users Hotel Requests ~", other.Get(other.Location));
        }
    }
}
