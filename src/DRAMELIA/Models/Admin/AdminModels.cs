/*
 * Entity and enum definitions for the admin area: banners, blogs, splash screens, vendor ratings,
 * notifications, chats with their messages, and slider text. Most classes derive from BaseModel,
 * while Chat and Messages declare their own int Id and CreatedAt. NotMapped properties such as the
 * uploaded ImageFile travel with form posts but get no database column. ForeignKey attributes pair
 * each user-id string with its ApplicationUser navigation, and EnumExtensions.DisplayName turns
 * enum values such as Notifications.NotificationType into the text of their Display attributes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace DRAMELIA.Models.Admin
{
    //Banner
    public class Banner : BaseModel
    {
        public string Title { get; set; }
        public string Thumbnail { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        //For Validation
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
    }

    //Blog
    public class Blog : BaseModel
    {
        public Blog()
        {
            // New blogs start active; when EF loads a row it overwrites this default with the
            // stored value.
            this.IsActive = true;
        }
        public string Title { get; set; }
        /// <summary>
        /// Description must be present and at least 20 characters, so 19 characters fails; {0} in
        /// the message is replaced by the property's display name, here Description.
        /// </summary>
        [Required(ErrorMessage = "This feild is required")]
        [MinLength(20, ErrorMessage = "The {0} must be atleast 20 characters.")]
        public string Description { get; set; }
        public string Thumbnail { get; set; }

        /// <summary>
        /// ImageFile only carries the uploaded image on a form post; NotMapped keeps it out of the
        /// table, so only the other properties are stored.
        /// </summary>
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
        public string Url { get; set; }
        public bool IsActive { get; set; }
    }

    //Splash Screen
    public class SpalshScreen : BaseModel
    {
        public string Name { get; set; }
        public string Thumbnail { get; set; } 
    
    
        //For Validation
        [NotMapped]
        public System.Web.HttpPostedFileBase ImageFile { get; set; }
    }
    public class VendorRating : BaseModel
    {
        public string VendorId { get; set; }
        public string Review { get; set; }
        /// <summary>
        /// Rating is nullable, so a review can be saved without a score.
        /// </summary>
        public int? Rating { get; set; }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Finds the enum member's field by name and returns the Name of its DisplayAttribute, e.g.
        /// Notifications.NotificationType.ad_added gives "Vendor Published New Ad". A member
        /// without a Display attribute leaves attrs empty, so attrs[0] throws, and a value not
        /// defined in the enum makes Enum.GetName return null, which GetMember then rejects.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            var enumType = value.GetType();
            var enumValue = Enum.GetName(enumType, value);
            var member = enumType.GetMember(enumValue)[0];

            var attrs = member.GetCustomAttributes(typeof(DisplayAttribute), false);
            var outString = ((DisplayAttribute)attrs[0]).Name;

            // With a ResourceType set, Name acts as a resource key, so GetName replaces it with
            // the resolved resource string.
            if (((DisplayAttribute)attrs[0]).ResourceType != null)
            {
                outString = ((DisplayAttribute)attrs[0]).GetName();
            }
            return outString;
        }
    }

    //Notifications
    public class Notifications:BaseModel
    {
        /// <summary>
        /// Each member's Display name is the text DisplayName returns for that event; EF stores the
        /// enum as its int value, so reordering or inserting members changes the meaning of saved
        /// rows.
        /// </summary>
        public enum NotificationType
        {
            [Display(Name ="New Customer Registered")]
            customer_added,
            [Display(Name ="Customer Requested For Offer")]
            offer_request,
            [Display(Name ="Vendor Requested For Package")]
            package_request,
            [Display(Name ="Vendor Requested For Custom Package")]
            package_custom_request,
            [Display(Name ="Vendor Requested For Package Freeze")]
            freeze_request,
            [Display(Name ="Vendor Requested For Package Activation")]
            activation_request,
            [Display(Name = "Vendor Requested For Package Deactivation")]
            deactivation_request,
            [Display(Name = "Vendor Published New Ad")]
            ad_added,
            [Display(Name = "Vendor Published New Offer")]
            offer_added,
            [Display(Name = "Customer Cancel Request For Offer")]
            offer_request_cancel,
            [Display(Name = "Vendor Cancel Request For Package")]
            package_request_cancel
        }
        /// <summary>
        /// Names the kind of recipient a notification targets, stored as 0 for admin, 1 for vendor
        /// and 2 for customer.
        /// </summary>
        public enum Notifiable
        {
            admin,
            vendor,
            customer
        }
      
        /// <summary>
        /// ReadAt is nullable so a notification can be saved before it has a read time;
        /// DataType.Date only affects rendering and editing, not the stored column.
        /// </summary>
        [DataType(DataType.Date)]
        public DateTime? ReadAt { get; set; }
        public NotificationType Notification { get; set; }
        public Notifiable Type { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// User holds the recipient's ApplicationUser key and ForeignKey ties it to UserProxy;
        /// being a string, it may be null.
        /// </summary>
        [ForeignKey("UserProxy")]
        public string User { get; set; }


        //ForiegnKey
        public virtual ApplicationUser UserProxy { get; set; }
    }


    //Chat
    public class Chat  
    {
        /// <summary>
        /// Chat does not derive from BaseModel, so it declares its own Id key and CreatedAt.
        /// </summary>
        public int Id { get; set; }
        //seller
        [ForeignKey("uObject1")]
        public string User1 { get; set; }
        //Buyer
        [ForeignKey("uObject2")]
        public string User2 { get; set; }
        public DateTime CreatedAt { get; set; }


        //ForeignKeys

        public virtual ICollection<Messages>MessagesList { get; set; }
        /// <summary>
        /// Both navigations point at ApplicationUser, so the ForeignKey attributes on User1 and
        /// User2 are what tell EF which key belongs to which navigation.
        /// </summary>
        public virtual ApplicationUser uObject1 { get; set; }
        public virtual ApplicationUser uObject2 { get; set; }
    }

    //Message
    public class Messages  
        //Has Created and Read
    {
        public int Id { get; set; }

        /// <summary>
        /// ChatId is a non-nullable int, so every message must belong to an existing Chat.
        /// </summary>
        [ForeignKey("ChatObject")]
        public int ChatId { get; set; }

        /// <summary>
        /// SenderId and ReceiverId both reference ApplicationUser; the ForeignKey names bind the
        /// sender to UserObject and the receiver to UserObject2.
        /// </summary>
        [ForeignKey("UserObject")]
        public string SenderId { get; set; }

        [ForeignKey("UserObject2")]
        public string ReceiverId { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Unlike CreatedAt, ReadAt is nullable, so a message can be stored before any read time is
        /// set.
        /// </summary>
        public DateTime? ReadAt { get; set; }

        public string Message { get; set; }

        //ForiegnKeys

        public virtual ApplicationUser UserObject { get; set; }

        public virtual ApplicationUser UserObject2 { get; set; }

        public virtual Chat ChatObject { get; set; }
    }

    //Slider Text
    public class SliderText : BaseModel
    {
        /// <summary>
        /// BannerText is required, at most 100 characters through StringLength and at least 20
        /// through MinLength: 15 characters fails MinLength and 120 fails StringLength. The 100
        /// limit matches the maxLength of the SliderTexts column created by the migration.
        /// </summary>
        [Required(ErrorMessage = "This feild is required")]
        [StringLength(100, ErrorMessage = "The {0} must have 20 100 characters")]
        [MinLength(20)]
        public string BannerText { get; set; }
    }
}
