/*
 * Shared base for entities: an integer key, the owning user's id linked by ForeignKey to
 * UserObject, and creation and update times.
 */
using System;
using System.Web;
using DRAMELIA.Models.Offer;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DRAMELIA.Areas.Admin.ViewModel;



namespace DRAMELIA.Models
{
    public class BaseModel
    {
        public int Id { get; set; }

        [ForeignKey("UserObject")]
        public string UserId { get; set; }

        /// <summary>
        /// Shown and edited as day/month/year.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        public DateTime CreatedAt { get; set; }

        [DataType(DataType.Date)]
        public DateTime? UpdatedAt { get; set; }
        
        /// <summary>
        /// Virtual, so Entity Framework can load it lazily.
        /// </summary>
        public virtual ApplicationUser UserObject{ get; set;}
    }
    
}
