/*
 * Serves the public tour site. The pages cover tour packages and their offers, the gallery, the
 * blog, the contact form, and flight-ticket and hotel bookings. Each action opens its own
 * ValnoVelDB context, loads or changes rows, and fills ViewBag with page title, active page and
 * the Error and Success messages carried over from TempData. Lists are paged with PagedList,
 * usually nine items a page. Booking posts check the form, then either pass the collected values
 * to a Stripe payment view, or save the booking and lower the tour's flight tickets or the hotel's
 * free rooms in the same SaveChanges. Failures set a TempData message and redirect, and the next
 * GET action copies it into ViewBag.
 */
using Microsoft.AspNet.Identity;
using Microsoft.Owin;
using DRAMELIA.Models;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using PagedList;
using static DRAMELIA.Models.TourCategoryModel;

namespace ValnoVel.Areas.Tours.Controllers
{
    public partial class HomeController : Controller
    {
        public ActionResult Index(int? page)
        {
            ValnoVelDB db = new ValnoVelDB();
            int pageSize = 9;
            // A missing page number means page 1. PagedList counts pages from 1, so with a page
            // size of 9, page 3 holds items 19 to 27.
            int pageIndex = (page ?? 1);
            // Only the first three featured tours are shown, taken in ascending Order.
            ViewBag.FeaturedTours = db.FeaturedTours.OrderBy(ft => ft.Order).Take(3).ToList();
            ViewBag.SpecialTours = db.SpecialTours.ToList();
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            // Reading TempData here marks the entry for removal at the end of this request, so a
            // message set before a redirect is shown once only.
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            // ToList loads every package first, so the paging that follows runs in memory over the
            // whole table.
            return View(db.ToursPackages.ToList().ToPagedList(pageIndex, pageSize));
        }
        public ActionResult Offers(int? page)
        {
            int pageSize = 9;
            int pageIndex = (page ?? 1);
            ValnoVelDB db = new ValnoVelDB();
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            // Include loads each package's offers along with it. The Count test runs in the query,
            // so only packages with at least one offer reach the page.
            return View(db.ToursPackages.Include("Offers").Where(tp => tp.Offers.Count() > 0).ToList().ToPagedList(pageIndex, pageSize));
        }
        public ActionResult Gallery()
        {
            ValnoVelDB db = new ValnoVelDB();
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(db.GalleryImages.ToList());
        }

        public ActionResult Offer_sub()
        {

            ValnoVelDB db = new ValnoVelDB();


            // Returns every offer subcategory at once, with no paging and no TempData messages.
            return View(db.OfferSubcats.ToList());
        }
        public ActionResult Search(int? page)
        {
            // Since We Have No Search Function So Far , We Show The User The Index Page
            ValnoVelDB db = new ValnoVelDB();
            int pageSize = 9;
            int pageIndex = (page ?? 1);
            ViewBag.FeaturedTours = db.FeaturedTours.OrderBy(ft => ft.Order).Take(3).ToList();
            ViewBag.SpecialTours = db.SpecialTours.ToList();
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            // The Index view is named explicitly because this action has a different name. ViewBag
            // is filled exactly as Index fills it, so the page looks the same.
            return View("Index", db.ToursPackages.ToList().ToPagedList(pageIndex, pageSize));
        }
        [HttpPost]
        public ActionResult SearchByHotelName(string SearchBar, int? page)
        {
            // Check If The Search Bar Is Not Empty
            if (!String.IsNullOrWhiteSpace(SearchBar))
            {
                ValnoVelDB db = new ValnoVelDB();
                int pageSize = 9;
                int pageIndex = (page ?? 1);
                ViewBag.FeaturedTours = db.FeaturedTours.OrderBy(ft => ft.Order).Take(3).ToList();
                ViewBag.SpecialTours = db.SpecialTours.ToList();
                // The raw search text is echoed into the page title.
                ViewBag.PageTitle = "Search Results For: " + SearchBar;
                ViewBag.ActivePage = "Home";
                ViewBag.Error = TempData["Error"];
                ViewBag.Success = TempData["Success"];
                // Filter the ToursPackages list by the search bar value using LINQ
                var filteredTours = db.ToursPackages.Where(tp => tp.Hotels.Any(hotel => hotel.Name.ToLower().Contains(SearchBar.ToLower()))).OrderByDescending(tp => tp.CreatedAt);
                return View("Index", filteredTours.ToList().ToPagedList(pageIndex, pageSize));
            }
            else
            {
                // Redirect the user to the Index page without any search criteria
                return RedirectToAction("Index");
            }
        }

        [HttpPost]
        public ActionResult SearchByPrice(decimal? MinPrice, decimal? MaxPrice, int? page)
        {
            // Check If The Min Or The Max Prices Is Not null
            if (MinPrice != null || MaxPrice != null )
            {
                ValnoVelDB db = new ValnoVelDB();
                int pageSize = 9;
                int pageIndex = (page ?? 1);
                ViewBag.FeaturedTours = db.FeaturedTours.OrderBy(ft => ft.Order).Take(3).ToList();
                ViewBag.SpecialTours = db.SpecialTours.ToList();
                // MinPrice null with MaxPrice 500 gives "Search Results For: 0 ~ 500". MinPrice
                // 100 with no MaxPrice gives "Search Results For: 100".
                ViewBag.PageTitle = "Search Results For: " +((MinPrice == null) ? "0" : MinPrice.ToString());
                if (MaxPrice != null) ViewBag.PageTitle += " ~ " + MaxPrice;
                ViewBag.ActivePage = "Home";
                ViewBag.Error = TempData["Error"];
                ViewBag.Success = TempData["Success"];
                // Filter the ToursPackages list by the search price using LINQ
                var filteredTours = db.ToursPackages.Where(tp => tp.Hotels.Any(hotel => (MinPrice == null || tp.TourPrice >= MinPrice) && (MaxPrice == null || tp.TourPrice <= MaxPrice))).OrderByDescending(tp => tp.CreatedAt);
                return View("Index", filteredTours.ToList().ToPagedList(pageIndex, pageSize));
            }
            else
            {
                // Redirect the user to the Index page without any search criteria
                return RedirectToAction("Index");
            }
        }

        [HttpPost]
        public ActionResult SearchByPackageCategory(string PackageCategory, int? page)
        {
            // Check If The Package Category Is Not null
            if (!String.IsNullOrWhiteSpace(PackageCategory))
            {
                ValnoVelDB db = new ValnoVelDB();
                int pageSize = 9;
                int pageIndex = (page ?? 1);
                ViewBag.FeaturedTours = db.FeaturedTours.OrderBy(ft => ft.Order).Take(3).ToList();
                ViewBag.SpecialTours = db.SpecialTours.ToList();
                ViewBag.PageTitle = "Search Results For: " + PackageCategory_Translate(PackageCategory);
                ViewBag.ActivePage = "Home";
                ViewBag.Error = TempData["Error"];
                ViewBag.Success = TempData["Success"];
                // Filter the ToursPackages list by the search category using LINQ
                var category = (Category)Enum.Parse(typeof(Category), PackageCategory);
                var filteredTours = db.ToursPackages.Where(tp => tp.Category == category).OrderByDescending(tp => tp.CreatedAt);
                return View("Index", filteredTours.ToList().ToPagedList(pageIndex, pageSize));
            }
            else
            {
                // Redirect the user to the Index page without any search criteria
                return RedirectToAction("Index");
            }
        }

        public ActionResult Blog(int? page)
        {
            ValnoVelDB db = new ValnoVelDB();
            // The blog lists ten articles a page, in the order the database returns them, paged in
            // memory after ToList.
            int pageSize = 10;
            int pageIndex = (page ?? 1);
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(db.Articles.ToList().ToPagedList(pageIndex, pageSize));
        }
        public ActionResult Visa_Article(int? ArticleId, int? CurrentArticleId, int? Page)
        {
            // Check if ArticleId is null and redirect to Blog page if true
            if (ArticleId == null)
            {
                TempData["Error"] = "You Need To Select An Article First To View It ~";
                return RedirectToAction("Blog");
            }

            // Get the database context and fetch the article and related data
            ValnoVelDB db = new ValnoVelDB();
            // The comments and their likes load together with the article. SingleOrDefault gives
            // null when nothing matches, which is handled below.
            var article = db.Articles.Include("Comments").Include("Comments.Likes").SingleOrDefault(a => a.Id == ArticleId);
            // Every article is loaded as well and becomes the first item of the view's tuple.
            var articles = db.Articles.ToList();
            // Set default page index if Page parameter is null
            int pageIndex = (Page ?? 1);

            // Check if article is null and redirect to Blog page with error message if true
            if (article == null)
            {
                TempData["Error"] = "No Article With Such Id ~";
                return RedirectToAction("Blog", new { page = pageIndex });
            }

            // Set the page title and active page values in ViewBag
            ViewBag.PageTitle = article.Title;
            ViewBag.ActivePage = "Blog";

            // Get the error and success messages from TempData and set them in ViewBag
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];

            // Return the view with the necessary data
            return View(new Tuple<IEnumerable<Article>, Article, int?, int?>(articles, article, ArticleId, pageIndex));
        }
        public ActionResult FilterArticles(string searchText, int? page)
        {
           
                ValnoVelDB db = new ValnoVelDB();
                int pageSize = 10;
                int pageIndex = (page ?? 1);
                ViewBag.Error = TempData["Error"];
                ViewBag.Success = TempData["Success"];
                // Filtering, sorting and paging stay on the IQueryable, so PagedList applies the
                // skip and take inside the database query instead of loading every article.
                var articles = db.Articles.Where(x => x.Title.ToLower().Contains(searchText) || x.Text.Contains(searchText)).OrderByDescending(x => x.CreatedAt).ToPagedList(pageIndex, pageSize);
                // Count on the paged list counts only the items on the current page, so this
                // number is at most 10.
                ViewBag.Message = $"{articles.Count()} results result for \"{searchText}\"";
                ViewBag.SearchText = searchText;
                // The results are drawn with the Blog view, which gets the same paged article type
                // that Blog passes it.
                return View("Blog", articles);
        }
        public ActionResult Contact()
        {
            ValnoVelDB db = new ValnoVelDB();
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View();
        }

        [HttpPost]
        public ActionResult Contact(string Name, string Email, string Phone, string Message)
        {
            ValnoVelDB db = new ValnoVelDB();
            // All four fields must be non-blank before any mail is attempted. Otherwise only the
            // error message is set.
            if (!String.IsNullOrWhiteSpace(Name) && !String.IsNullOrWhiteSpace(Email) && !String.IsNullOrWhiteSpace(Phone) && !String.IsNullOrWhiteSpace(Message))
            {
                try
                {
                    // Host, port and SSL flag come from appSettings. A missing or malformed port
                    // or flag makes int.Parse or bool.Parse throw inside the try, so it ends in
                    // the same error message as a failed send.
                    var client = new System.Net.Mail.SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]))
                    {
                        Credentials = new System.Net.NetworkCredential("site.owner@mail.example", "<SMTP_PASSWORD>"),
                        EnableSsl = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpSsl"])
                    };

                    // The visitor's address is used as the sender and the fixed site inbox as the
                    // recipient. The body puts each of the four fields on its own line.
                    client.Send($"{Email}", "site.owner@mail.example", "Quavotor-O-Ixnedex: - Message", $"\nName: {Name}\nEmail: {Email}\nPhone: {Phone}\nMessage: {Message}");

                    TempData["Success"] = "Message Sent Successfully";
                }
                catch (Exception ex)
                {
                    TempData["Error"] = "Fail To Send Your Message , Try Again";
                }

            }
            else
            {
                TempData["Error"] = "You Should Fill Out All The Required Fields ~";
            }
            // Every outcome redirects to the GET Contact action, which reads the message just
            // stored in TempData.
            return RedirectToAction("Contact");
        }

        public ActionResult UmrahZiarat()
        {
            ValnoVelDB db = new ValnoVelDB();
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View();
        }
        public ActionResult Ourpackages(int? page)
        {
            ValnoVelDB db = new ValnoVelDB();
            int pageSize = 9;
            int pageIndex = (page ?? 1);
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            // OurPackages are paged nine to a page, in memory, the same way as the Index list.
            return View(db.OurPackages.ToList().ToPagedList(pageIndex, pageSize));
        }
        public ActionResult FlightTicket(int? id)
        {
            ValnoVelDB db = new ValnoVelDB();
            var currentUserId = User.Identity.GetUserId();

            if (id == null)
            {
                TempData["Error"] = "You Need To Choose Tour First ~";
                return RedirectToAction("Index");
            }

            // Find looks the tour up by primary key. The tracked entity is what the booking post
            // later changes.
            var tour = db.ToursPackages.Find(id);

            if (tour == null)
            {
                TempData["Error"] = "No Tour With Such Id ~";
                return RedirectToAction("Index");
            }

            ViewBag.ActivePage = "Home";
            var bookedTickets = db.BookingFlightTickets.Where(b => b.ToursPackage.Id == tour.Id);
            // Adds the PeopleCount of every booking for this tour to the TotalPeople of this
            // user's own bookings for it. Casting to int? makes Sum return null over no rows, and
            // ?? turns that into 0. For example, bookings of 2 and 3 people, where the user's own
            // booking has TotalPeople 3, give 5 + 3 = 8.
            ViewBag.SeatsBooked = (bookedTickets.Sum(bft => (int?)bft.PeopleCount) ?? 0) + (bookedTickets.Where(ts => ts.UserId == currentUserId).Sum(bft => (int?)bft.TotalPeople) ?? 0);
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(tour);
        }

        [HttpPost]
        public ActionResult FlightTicket(int? TourId, string PaymentMethod, int? TotalPeople, bool IsChlid, int? Child, string ReservationDate, string InvoiceEmail, decimal? GrandTotal)
        {
            ValnoVelDB db = new ValnoVelDB();
            var currentUserId = User.Identity.GetUserId();

            if (TourId == null)
            {
                TempData["Error"] = "You Need To Pass Tour Id ~";
                return RedirectToAction("Index");
            }

            var tour = db.ToursPackages.Find(TourId);

            if (tour == null)
            {
                TempData["Error"] = "No Tour With Such Id ~";
                return RedirectToAction("Index");
            }
            // The && chain checks the nulls before the arithmetic that uses them. Children are
            // allowed only when IsChlid is set, otherwise Child must be 0. There must be at least
            // one adult, and the tour must have tickets left covering adults plus children. With 5
            // tickets, 3 adults and 2 children pass (5 >= 5), but 3 adults and 3 children fail.
            if (!String.IsNullOrWhiteSpace(PaymentMethod) && TotalPeople != null && (IsChlid == true || Child == 0) && Child != null && GrandTotal != null && !String.IsNullOrWhiteSpace(InvoiceEmail) && tour != null && 0 < tour.FlightTickets && tour.FlightTickets >= TotalPeople + Child && TotalPeople > 0)
            {
                // With no payment keys stored, every payment method is refused, not only Stripe.
                var keys = db.StripePaymentKeys.ToList();

                if (keys.Count() == 0)
                {
                    TempData["Error"] = "Can't Pay Now Because Payment Keys Isn't Set Yet ~";
                    return RedirectToAction("Index");
                }

                // The Stripe path returns the payment view before the date is parsed. It saves
                // nothing and leaves the ticket count unchanged, and the tuple's sixth item is
                // passed as null.
                if (PaymentMethod == "Stripe")
                {
                    // Return To The Flight Ticket Booking Payment Page
                    return View("FlightTicketPayment", new Tuple<List<StripePaymentKey>, ToursPackages, string, int?, int?, string, string, Tuple<decimal?>>(keys, tour, PaymentMethod, TotalPeople, Child, null, InvoiceEmail, new Tuple<decimal?>(GrandTotal)));
                }

                // Transform The Date String To DateTime Type Object
                DateTime? date;
                try
                {
                    // The format is day, month, then four-digit year. The null provider means the
                    // current culture. A null, empty or differently shaped string throws and ends
                    // in the catch below.
                    date = DateTime.ParseExact(ReservationDate, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    TempData["Error"] = "Ivalid Reservation Date ~";
                    return RedirectToAction("Index");
                }

                // Save The Flight Ticket Booking In The DataBase
                BookingFlightTicket bookingFlightTicket = new BookingFlightTicket { UserId = currentUserId, ToursPackage = db.ToursPackages.Find(TourId), PaymentMethod = PaymentMethod, PeopleCount = (int)TotalPeople + (int)Child, AdultsCount = (int)TotalPeople, ChlidCount = (int) Child, OrderDate = DateTime.Now, ReservationDate = date, InvoiceEmail = InvoiceEmail, GrandTotal = (decimal)GrandTotal };
                // The tour from Find is tracked, so the reduced count and the new booking are
                // written by the single SaveChanges below. With 5 tickets and 3 adults plus 2
                // children, the count drops to 0, and the next post fails the 0 < FlightTickets
                // test.
                tour.FlightTickets -= (int)TotalPeople + (int)Child;
                db.BookingFlightTickets.Add(bookingFlightTicket);
                db.SaveChanges();
                TempData["Success"] = "Your Have Book The Tour Flight Ticket";
                return RedirectToAction("Index");
            }
            else
            {
                TempData["Error"] = "You Should Fill Out All The Required Fields , And Flight Tickets Should Be Less Or Equal To The Available Seats ~";
                // A failed check goes back to the GET form for the same tour, where the error is
                // shown.
                return RedirectToAction("FlightTicket", new { id = TourId });
            }
        }


        public ActionResult FlightTicketRequest(int? id)
        {
            ValnoVelDB db = new ValnoVelDB();
            var currentUserId = User.Identity.GetUserId();
            if (id == null)
            {
                TempData["Error"] = "You Need To Select Flight Ticket First ~";
                return RedirectToAction("Index");
            }
            var bookingFlightTicket = db.BookingFlightTickets.Find(id);
            if (bookingFlightTicket == null)
            {
                TempData["Error"] = "No Booking Flight Ticket With Such Id ~";
                return RedirectToAction("Index");
            }
            else if (bookingFlightTicket.UserId != currentUserId && !User.IsInRole("Admin"))
            {
                // Only the user who made the booking or a user in the Admin role may view it.
                TempData["Error"] = "You Don't Have The Permssion To View Other Users Flight Tickets Requests ~";
                return RedirectToAction("Index");
            }

            ViewBag.ActivePage = "Home";
            ViewBag.PageTitle = bookingFlightTicket.ToursPackage.Title;
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(bookingFlightTicket);
        }

        public ActionResult HotelBooking(int? id)
        {
            ValnoVelDB db = new ValnoVelDB();
            if (id == null)
            {
                TempData["Error"] = "You Need To Choose Tour First ~";
                return RedirectToAction("Index");
            }
            var tour = db.ToursPackages.Find(id);
            if (tour == null)
            {
                TempData["Error"] = "No Tour With Such Id ~";
                return RedirectToAction("Index");
            }
            else if(tour.Hotels.Count() == 0)
            {
                // A tour with no hotels never reaches the hotel booking form.
                TempData["Error"] = "This Tour Doesn't Has Any Hotels To Book ~";
                return RedirectToAction("Index");
            }
            ViewBag.ActivePage = "Home";
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(tour);
        }

        [HttpPost]
        public ActionResult HotelBooking(int? TourId, int? HotelId, int? RoomsCount, string PaymentMethod, int? TotalPeople, bool IsChlid, int? Child, string CheckInDate, string CheckOutDate, string InvoiceEmail, decimal? GrandTotal)
        {
            ValnoVelDB db = new ValnoVelDB();
            String currentUserId = User.Identity.GetUserId();

            if (TourId == null)
            {
                TempData["Error"] = "You Need To Pass Tour Id ~";
                return RedirectToAction("Index");
            }

            var tour = db.ToursPackages.Find(TourId);

            if (tour == null)
            {
                TempData["Error"] = "No Tour With Such Id ~";
                return RedirectToAction("Index");
            }

            // The same children rule as for flights applies here. The two date strings are only
            // checked for null at this point and are parsed further down.
            if (!String.IsNullOrWhiteSpace(PaymentMethod) && HotelId != null && RoomsCount != null && TotalPeople != null && (IsChlid == true || Child == 0) && Child != null && GrandTotal != null && !String.IsNullOrWhiteSpace(InvoiceEmail) && tour != null && CheckInDate != null && CheckOutDate != null)
            {
                var keys = db.StripePaymentKeys.ToList();
                // As with flights, missing payment keys stop every payment method.
                if (keys.Count() == 0)
                {
                    TempData["Error"] = "Can't Pay Now Because Payment Keys Isn't Set Yet ~";
                    return RedirectToAction("Index");
                }
                // Transform The CheckIn Date String To DateTime Type Object
                DateTime? checkInDate;
                try
                {
                    // Check-in and check-out both use the day, month, four-digit year format.
                    checkInDate = DateTime.ParseExact(CheckInDate, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    TempData["Error"] = "Invalid CheckIn Date ~";
                    return RedirectToAction("Index");
                }
                // Transform The CheckOut Date String To DateTime Type Object
                DateTime? checkOutDate;
                try
                {
                    checkOutDate = DateTime.ParseExact(CheckOutDate, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    TempData["Error"] = "Invalid CheckOut Date ~";
                    return RedirectToAction("Index");
                }
                // Check-in must fall strictly before check-out, so the same date for both is
                // refused.
                if (checkInDate >= checkOutDate)
                {
                    TempData["Error"] = "The CheckIn Date Must Be Before The CheckOut Date ~" ;
                    return RedirectToAction("Index");
                }
                Hotel hotel = db.Hotels.Find(HotelId);
                // Asking for exactly the free number of rooms is allowed: with 4 free, a request
                // for 4 passes and leaves 0, while a request for 5 returns to the form.
                if (hotel.AvailableRooms < RoomsCount)
                {

                    TempData["Error"] = "You Book More Rooms Than The Hotel Available Ones ~";
                    return RedirectToAction("HotelBooking", new { id = TourId });
                }

                // The Stripe path hands the values to the payment view before anything is saved or
                // any rooms are taken. The first string of the inner tuple is null.
                if (PaymentMethod == "Stripe")
                {
                    // Return To The Hotel Booking Payment Page
                    return View("HotelBookingPayment", new Tuple<List<StripePaymentKey>, ToursPackages, Hotel, int?, string, int?, int?, Tuple<string, string, string, string, decimal?>>(keys, tour, hotel, RoomsCount, PaymentMethod, TotalPeople, Child, new Tuple<string, string, string, string, decimal?>(null, CheckInDate, CheckOutDate, InvoiceEmail, GrandTotal)));
                }

                // Save The Hotel Booking In The DataBase
                BookingHotel bookingHotel = new BookingHotel { UserId = currentUserId, ToursPackages = db.ToursPackages.Find(TourId), Hotel = db.Hotels.Find(HotelId), RoomsCount = (int)RoomsCount, PaymentMethod = PaymentMethod, PeopleCount = (int)TotalPeople + (int)Child , AdultsCount = (int)TotalPeople, ChildCount = (int) Child, BookingDate = DateTime.Now, CheckInDate = checkInDate, CheckOutDate = checkOutDate, InvoiceEmail = InvoiceEmail, GrandTotal = (decimal)GrandTotal };
                // The hotel from Find is tracked, so the reduced room count is written by the same
                // SaveChanges as the new booking.
                hotel.AvailableRooms -= (int)RoomsCount;
                db.BookedHotels.Add(bookingHotel);
                db.SaveChanges();
                TempData["Success"] = "Your Have Book The Hotel";
            }
            else
            {
                TempData["Error"] = "You Should Fill Out All The Required Fields ~" ;
                return RedirectToAction("HotelBooking", new { id = TourId });
            }
            // Only the saved, non-Stripe path reaches this redirect.
            return RedirectToAction("Index");
        }


        public ActionResult HotelBookingRequest(int? id)
        {
            ValnoVelDB db = new ValnoVelDB();
            var currentUserId = User.Identity.GetUserId();
            if (id == null)
            {
                TempData["Error"] = "You Need To Select Hotel Reservation First ~";
                return RedirectToAction("Index");
            }
            var bookingHotel = db.BookedHotels.Find(id);
            if (bookingHotel == null)
            {
                TempData["Error"] = "No Booking Hotel With Such Id ~";
                return RedirectToAction("Index");
            }
            else if (bookingHotel.UserId != currentUserId && !User.IsInRole("Admin"))
            {
                // Only the user who made the booking or a user in the Admin role may view it.
                TempData["Error"] = "You Don't Have The Permssion To View Other Users Hotel Requests ~";
                return RedirectToAction("Index");
            }

            ViewBag.ActivePage = "Home";
            ViewBag.PageTitle = bookingHotel.ToursPackages.Title;
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            return View(bookingHotel);
        }

        /// <summary>
        /// Category is nullable so that a missing or unbindable value arrives as null and is caught
        /// below, instead of failing the binding.
        /// </summary>
        public ActionResult PackageCategory(Category? Category, int? page)
        {
            if (Category == null)
            {
                TempData["Error"] = "You Need To Pass Category Name ~";
                return RedirectToAction("Index", "Home");
            }
            ValnoVelDB db = new ValnoVelDB();
            int pageSize = 9;
            int pageIndex = (page ?? 1);
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];
            // The category filter runs in the query. Paging then happens in memory after ToList.
            var toursPackages = db.ToursPackages.Where(tp => tp.Category == Category);
            return View(toursPackages.ToList().ToPagedList(pageIndex, pageSize));
        }

        /// <summary>
        /// Looks the article up by primary key. The messages call it a blog, but the lookup reads
        /// Articles.
        /// </summary>
        public ActionResult ReadArticle(int? id)
        {
            // Connect To The DB
            ValnoVelDB db = new ValnoVelDB();

            // Check If method id Parameter Is Null If True Return Error
            if (id == null)
            {
                TempData["Error"] = "You Need To Select Blog First ~";
                return RedirectToAction("Index", "Home");
            }

            // Get The Article From The DB
            Article article = db.Articles.Find(id);

            // Check If Article With The Passed Id Exists If False Return Error
            if (article == null)
            {
                TempData["Error"] = "No Blog For Sush Id ~";
                return RedirectToAction("Index", "Home");
            }
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];

            // Return The View With The Article
            return View(article);
        }

        public ActionResult ShowOurPackages()
        {
            ValnoVelDB db = new ValnoVelDB();
            // Each package comes with its four related collections loaded in the same query. The
            // whole list is returned without paging.
            var ourPackages = db.OurPackages.Include("OurTourPackageImages").Include("OurPackageSubCategories").Include("OurPackageTourTypes").Include("OurPackagePlaceTypes").ToList();
            return View(ourPackages);
        }


        /// <summary>
        /// Looks the package up by primary key with Find. Related data is not loaded here.
        /// </summary>
        public ActionResult ReadOurPackage(int? id)
        {
            // Connect To The DB
            ValnoVelDB db = new ValnoVelDB();

            // Check If method id Parameter Is Null If True Return Error
            if (id == null)
            {
                TempData["Error"] = "You Need To Select Our_Package First ~";
                return RedirectToAction("Index", "Home");
            }

            // Get The OurPackage From The DB
            OurPackages ourPackages = db.OurPackages.Find(id);

            // Check If OurPackage With The Passed Id Exists If False Return Error
            if (ourPackages == null)
            {
                TempData["Error"] = "No OurPackage For Sush Id ~";
                return RedirectToAction("Index", "Home");
            }
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];

            // Return The View With The OurPackage
            return View(ourPackages);
        }

        /// <summary>
        /// The id is taken as the Id of the tour package a special tour points to, not the special
        /// tour's own Id. The first special tour linked to that package is shown, with its images
        /// and the package's map, hotels and images loaded in the same query.
        /// </summary>
        public ActionResult ReadSpecial(int? id)
        {
            // Connect To The DB
            ValnoVelDB db = new ValnoVelDB();

            // Check If method id Parameter Is Null If True Return Error
            if (id == null)
            {
                TempData["Error"] = "You Need To Select Blog First ~";
                return RedirectToAction("Index", "Home");
            }





            // Get The Special Tour From The DB
            var specialTour = db.SpecialTours.Include("SpecialTourImages").Include("ToursPackage").Include("ToursPackage.TourMap").Include("ToursPackage.Hotels").Include("ToursPackage.ToursPackageImages").Where(st => st.ToursPackage.Id == id).FirstOrDefault();

            // Check If Special Tour With The Passed Id Exists If False Return Error
            if (specialTour == null)
            {
                TempData["Error"] = "No Blog For Sush Id ~";
                return RedirectToAction("Index", "Home");
            }
            ViewBag.PageTitle = "Home";
            ViewBag.ActivePage = "Home";
            ViewBag.Error = TempData["Error"];
            ViewBag.Success = TempData["Success"];

            // Return The View With The Special Tour
            return View(specialTour);
        }



    }
}
