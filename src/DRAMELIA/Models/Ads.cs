/*
 * Entity for a home-page ad, with its id, owner and timestamps taken from BaseModel. AdCategory
 * picks the left or right slot, and an uploaded image arrives in ImageFile, which is not stored as
 * a column.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DRAMELIA.Models.Offer;

namespace DRAMELIA.Models
{
    public class Ads : BaseModel
    {
        public enum AdsType
        {
            [Display(Name = "Left Home Page Ads")]
            Left_Ads,

            [Display(Name = "Right Home Page Ads")]
            Right_Ads
        }

        public Ads()
        {
            // New ads start out active.
            this.IsActive = true;
        }

        public string Title { get; set; }
        public string Thumbnail { get; set; }

        /// <summary>
        /// A null description passes this check.
        /// </summary>
        [MinLength(20, ErrorMessage = "The {0} must be atleast 20 characters.")]
        public string Description { get; set; }
        public int? InvoiceId { get; set; }
        public AdsType AdCategory { get; set; }
        public bool IsActive { get; set; }

        [NotMapped]
        public HttpPostedFileBase ImageFile { get; set; }

    }
}
