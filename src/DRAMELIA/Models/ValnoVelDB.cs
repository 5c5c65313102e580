using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace DRAMELIA.Models
{
    public class ValnoVelDB : DbContext
    {
        public ValnoVelDB() : base("name=ValnoVelDB") { }

        public virtual DbSet<ToursPackages> ToursPackages { get; set; }
        public virtual DbSet<FeaturedTour> FeaturedTours { get; set; }
        public virtual DbSet<SpecialTour> SpecialTours { get; set; }
        public virtual DbSet<GalleryImage> GalleryImages { get; set; }
        public virtual DbSet<OfferSubcat> OfferSubcats { get; set; }
        public virtual DbSet<Article> Articles { get; set; }
        public virtual DbSet<OurPackages> OurPackages { get; set; }
        public virtual DbSet<BookingFlightTicket> BookingFlightTickets { get; set; }
        public virtual DbSet<StripePaymentKey> StripePaymentKeys { get; set; }
        public virtual DbSet<Hotel> Hotels { get; set; }
        public virtual DbSet<BookingHotel> BookedHotels { get; set; }
    }

    public class ToursPackages
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime CreatedAt { get; set; }
        public decimal TourPrice { get; set; }
        public TourCategoryModel.Category Category { get; set; }
        public int FlightTickets { get; set; }
        public virtual ICollection<Hotel> Hotels { get; set; }
        public virtual ICollection<TourOffer> Offers { get; set; }
        public virtual TourMap TourMap { get; set; }
        public virtual ICollection<ToursPackageImage> ToursPackageImages { get; set; }
    }

    public class Hotel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int AvailableRooms { get; set; }
    }

    public class FeaturedTour
    {
        public int Id { get; set; }
        public int Order { get; set; }
    }

    public class SpecialTour
    {
        public int Id { get; set; }
        public virtual ToursPackages ToursPackage { get; set; }
        public virtual ICollection<SpecialTourImage> SpecialTourImages { get; set; }
    }

    public class Article
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public virtual ICollection<ArticleComment> Comments { get; set; }
    }

    public class ArticleComment
    {
        public int Id { get; set; }
        public virtual ICollection<CommentLike> Likes { get; set; }
    }

    public class OurPackages
    {
        public int Id { get; set; }
        public virtual ICollection<OurTourPackageImage> OurTourPackageImages { get; set; }
        public virtual ICollection<OurPackageSubCategory> OurPackageSubCategories { get; set; }
        public virtual ICollection<OurPackageTourType> OurPackageTourTypes { get; set; }
        public virtual ICollection<OurPackagePlaceType> OurPackagePlaceTypes { get; set; }
    }

    public class BookingFlightTicket
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public virtual ToursPackages ToursPackage { get; set; }
        public string PaymentMethod { get; set; }
        public int PeopleCount { get; set; }
        public int AdultsCount { get; set; }
        public int ChlidCount { get; set; }
        public int TotalPeople { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime? ReservationDate { get; set; }
        public string InvoiceEmail { get; set; }
        public decimal GrandTotal { get; set; }
    }

    public class BookingHotel
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public virtual ToursPackages ToursPackages { get; set; }
        public virtual Hotel Hotel { get; set; }
        public int RoomsCount { get; set; }
        public int PeopleCount { get; set; }
        public int AdultsCount { get; set; }
        public int ChildCount { get; set; }
        public string PaymentMethod { get; set; }
        public string InvoiceEmail { get; set; }
        public DateTime BookingDate { get; set; }
        public DateTime? CheckInDate { get; set; }
        public DateTime? CheckOutDate { get; set; }
        public decimal GrandTotal { get; set; }
    }

    public class GalleryImage { public int Id { get; set; } }
    public class OfferSubcat { public int Id { get; set; } }
    public class StripePaymentKey { public int Id { get; set; } }
    public class TourOffer { public int Id { get; set; } }
    public class TourMap { public int Id { get; set; } }
    public class ToursPackageImage { public int Id { get; set; } }
    public class SpecialTourImage { public int Id { get; set; } }
    public class CommentLike { public int Id { get; set; } }
    public class OurTourPackageImage { public int Id { get; set; } }
    public class OurPackageSubCategory { public int Id { get; set; } }
    public class OurPackageTourType { public int Id { get; set; } }
    public class OurPackagePlaceType { public int Id { get; set; } }
}
