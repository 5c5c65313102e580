/*
 * Entity classes for offers: subcategories, categories that each point to a subcategory, offers
 * within a category, carts, per-offer meta rows with an approval status, and view records. Each
 * class derives from BaseModel and links to its parent through an int foreign key paired with a
 * virtual navigation, while parents expose ICollection lists of children. Validation attributes,
 * including Foolproof's GreaterThan for comparing two prices, guard input, and NotMapped ImageFile
 * properties carry uploads that never reach the database. A second EnumExtensions.DisplayName
 * reads Display attributes from enums such as OfferMeta.Status.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using Foolproof;

namespace DRAMELIA.Models.Offer
{
    public class Cart : BaseModel
    {
        /// <summary>
        /// OfferId is non-nullable, so every cart row must reference an existing offer through
        /// OfferObject.
        /// </summary>
        [ForeignKey("OfferObject")]
        public int OfferId { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// The date column type keeps only the day in the database, and the display format shows it
        /// as two-digit day, two-digit month and four-digit year, also inside edit fields.
        /// </summary>
        [Column(TypeName = "date")]
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        public DateTime? ExpiryDate { get; set; }

        public int Price { get; set; }

        public virtual Offers OfferObject { get; set; }
        public virtual ICollection<Offers> OffersList { get; set; }
    }
    public class Offers : BaseModel
    {
        public Offers()
        {
            // New offers start active; EF overwrites this default with the stored value when
            // loading a row.
            this.IsActive = true;
        }
        public string Name { get; set; }
        [MinLength(20, ErrorMessage = "The {0} must be atleast 20 characters")]
        public string Description { get; set; }
        public int SalePrice { get; set; }
        /// <summary>
        /// GreaterThan compares against SalePrice during validation: UnitPrice 100 with SalePrice
        /// 80 passes, while 80 against 80 fails because equal is not greater.
        /// </summary>
        [GreaterThan("SalePrice",ErrorMessage = "UnitPrice must be greater than SalePrice.")]
        public int UnitPrice { get; set; }
        [Column(TypeName = "date")]
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        public DateTime? ExpiryDate { get; set; }
        public bool IsActive { get; set; }
        public bool IsVerified { get; set; }
        [ForeignKey("CategoryObject")]
        public int CategoryId { get; set; }
        public string Thumbnail { get; set; }
        public int item { get; set; }
        public int ItemLeft { get; set; }
        /// <summary>
        /// InvoiceId is nullable and has neither a ForeignKey attribute nor a navigation property,
        /// so EF treats it as a plain column.
        /// </summary>
        public int? InvoiceId { get; set; }


        //ForiegnKeys
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
        /// <summary>
        /// CategoryObject is the navigation for CategoryId, which is non-nullable, so every offer
        /// needs a category.
        /// </summary>
        public virtual OfferCategory CategoryObject { get; set; }
        public virtual ICollection<OfferMeta> OfferMetasList { get; set; }
        public virtual ICollection<OfferViews> OfferViewsList { get; set; }

    }
    public class OfferCategory : BaseModel
    {
        public OfferCategory()
        {
            this.IsActive = true;
        }
        public string Name { get; set; }
        [ForeignKey("SubCategoryObject")]
        public int SubCategoryId { get; set; }
        /// <summary>
        /// A 19-character description fails while 20 to 100 characters pass; a null description
        /// passes because StringLength does not check null values.
        /// </summary>
        [StringLength(100, ErrorMessage = "The description must have 20 to 100 characters", MinimumLength = 20)]
        public string Description { get; set; }
        public string Thumbnail { get; set; }
        public bool IsActive { get; set; }

        //ForiegnKeys
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
        public virtual OfferSubCategory SubCategoryObject { get; set; }
        public virtual ICollection<Offers> OffersList { get; set; }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Same lookup as the admin DisplayName, e.g. OfferMeta.Status.pending yields "Pending
        /// Approval"; a member without a Display attribute makes attrs[0] throw.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            var enumType = value.GetType();
            var enumValue = Enum.GetName(enumType, value);
            var member = enumType.GetMember(enumValue)[0];

            var attrs = member.GetCustomAttributes(typeof(DisplayAttribute), false);
            var outString = ((DisplayAttribute)attrs[0]).Name;

            if (((DisplayAttribute)attrs[0]).ResourceType != null)
            {
                outString = ((DisplayAttribute)attrs[0]).GetName();
            }
            return outString;
        }
    }
    public class OfferMeta : BaseModel
    {
        /// <summary>
        /// A new meta row starts unpaid and pending until these are changed.
        /// </summary>
        public OfferMeta()
        {
            Paid = false;
            IsActive = Status.pending;
        }

        /// <summary>
        /// Stored as its int value: approved 0, approvedbyadmin 1, pending 2, rejected 3, so
        /// reordering members changes the meaning of existing rows.
        /// </summary>
        public enum Status
        {
            [Display(Name ="Approved By Vendor")]
            approved,
            [Display(Name ="Approved By Admin")]
            approvedbyadmin,
            [Display(Name ="Pending Approval")]
            pending,
            [Display(Name ="Rejected")]
            rejected
        }
        [ForeignKey("OfferObject")]
        public int OfferId { get; set; }
        public bool Paid { get; set; }
        /// <summary>
        /// IsActive is typed as Status, so it holds one of the four approval states rather than a
        /// true or false flag.
        /// </summary>
        public Status IsActive { get; set; }
        public int Quantity { get; set; }
        //For Cusotmers
        public string Token { get; set; }
        /// <summary>
        /// Rating and Review are optional, so a meta row can exist before any rating is given.
        /// </summary>
        public int? Rating { get; set; }
        public string Review { get; set; }
        public virtual Offers OfferObject { get; set; }
    }
    public class OfferSubCategory:BaseModel
    {
        public OfferSubCategory()
        {
            this.IsActive = true;
        }
        public string Name { get; set; }
        [StringLength(100, ErrorMessage = "The Description must have 20 to 100 characters.", MinimumLength = 20)]
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public string Thumbnail { get; set; }


        //ForiegnKeys
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
        /// <summary>
        /// Collects the OfferCategory rows whose SubCategoryId points at this subcategory.
        /// </summary>
        public virtual ICollection<OfferCategory> CategoriesList { get; set; }
    }
    public class OfferViews : BaseModel
    {
        /// <summary>
        /// Each OfferViews row references exactly one offer, and Offers.OfferViewsList is the
        /// collection side of that link.
        /// </summary>
        [ForeignKey("OfferObject")]
        public int OfferId { get; set; }


        //ForiegnKeys
        public virtual Offers OfferObject { get; set; }
    }
}
