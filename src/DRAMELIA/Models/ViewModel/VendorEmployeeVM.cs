/*
 * Form model for creating a vendor employee account, with validation on username, address, phone,
 * email and password, plus three bool flags named for vendor ads, offers and packages.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace DRAMELIA.Models.ViewModel
{
    public class VendorEmployeeVM
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        [Required]
        public string Username { get; set; }

        [StringLength(100, ErrorMessage = "The address should have 20 to 100 characters", MinimumLength = 20)]
        public string Address { get; set; }

        /// <summary>
        /// Phone is a string checked only for length, 10 to 20 characters, so letters are not
        /// rejected here and a null value passes.
        /// </summary>
        [StringLength(20, ErrorMessage = "The phone number must have 10 to 20 numbers", MinimumLength = 10)]
        public string Phone { get; set; }


        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// StringLength checks only that the length is between 6 and 100 characters.
        /// </summary>
        [Required]
        [StringLength(100, ErrorMessage = "The password should have one special character and one number and one capital letter and minimum length should be 6", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }



        /// <summary>
        /// Compare fails unless ConfirmPassword equals Password exactly, e.g. "Abc123!" against
        /// "abc123!" fails because string equality is case-sensitive.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Confirm password")]
        [Compare("Password", ErrorMessage = "The password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }

        public bool VendorAd { get; set; }
        public bool VendorOffer { get; set; }

        public bool VendorPackage { get; set; }


        [NotMapped]
        public HttpPostedFileBase ImageFile { get; set; }
    }
}
