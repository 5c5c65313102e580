using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DRAMELIA.Models
{
    public class EditProfileViewModel
    {
        public string DisplayName { get; set; }

        [StringLength(100, ErrorMessage = "The address should have 20 to 100 characters", MinimumLength = 20)]
        public string Address { get; set; }

        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [StringLength(20, ErrorMessage = "The phone number must have 10 to 20 numbers", MinimumLength = 10)]
        public string Phone { get; set; }

        public HttpPostedFileBase ImageFile { get; set; }
    }
}
