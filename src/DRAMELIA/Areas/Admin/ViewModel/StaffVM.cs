using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DRAMELIA.Areas.Admin.ViewModel
{
    public class StaffVM
    {
        public string DisplayName { get; set; }

        [Required]
        public string Username { get; set; }

        [StringLength(100, ErrorMessage = "The address should have 20 to 100 characters", MinimumLength = 20)]
        public string Address { get; set; }

        [StringLength(20, ErrorMessage = "The phone number must have 10 to 20 numbers", MinimumLength = 10)]
        public string Phone { get; set; }

        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [Required]
        [StringLength(100, ErrorMessage = "The password should have one special character and one number and one capital letter and minimum length should be 6", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        public HttpPostedFileBase ImageFile { get; set; }

        public bool AdManagement { get; set; }
        public bool OfferManagement { get; set; }
        public bool PackageManagement { get; set; }
        public bool VendorManagement { get; set; }
        public bool BlogsManagement { get; set; }
        public bool CategoryManagement { get; set; }
        public bool CustomerManagement { get; set; }
        public bool StaffManagement { get; set; }
    }
}
