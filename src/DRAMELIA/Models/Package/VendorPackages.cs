/*
 * Records one package assigned to a vendor: its dates, bill, payment flag, lifecycle status and
 * remaining offer and ad counts. It links three rows through foreign keys, the vendor and the
 * assigning staff member, both ApplicationUser, and the Packages row. Unlike the other entities it
 * does not derive from BaseModel and declares its own Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAMELIA.Models.Package
{
    public class VendorPackages
    {
        public VendorPackages()
        {
            // New assignments start pending and unpaid.
            this.Status = InvoiceStatus.pending;
            IsPaid = false;
        }

        // Enum For Status
        public enum InvoiceStatus
        {
            /// <summary>
            /// Stored as ints in declaration order, pending 0 through freeze_request 7, so members
            /// must not be reordered.
            /// </summary>
            pending,
            approved,
            expired,
            rejected,
            deactivate_request,
            freeze,
            activation_request,
            freeze_request
        }

        public int Id { get; set; }

        [Column(TypeName = "date")]
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        public DateTime? AssignDate { get; set; }

        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        [Column(TypeName = "date")]
        public DateTime? ExpireDate { get; set; }
        public int? TotalBill { get; set; }
        public bool IsPaid { get; set; }
        public InvoiceStatus Status { get; set; }


        // For Foriegn
        [ForeignKey("VendorProxy")]
        public string UserId { get; set; }

        [ForeignKey("PackageProxy")]
        public int PackageId { get; set; }

        /// <summary>
        /// AssignBy and UserId both reference ApplicationUser, so the ForeignKey names are what
        /// separate StaffProxy from VendorProxy.
        /// </summary>
        [ForeignKey("StaffProxy")]
        public string AssignBy { get; set; }

        public int? OfferLeft { get; set; }

        public int? AdLeft { get; set; }

        public int? InvoiceValidity { get; set; }

        public virtual ApplicationUser VendorProxy { get; set; }
        public virtual ApplicationUser StaffProxy { get; set; }
        public virtual Packages PackageProxy { get; set; }

    }
}
