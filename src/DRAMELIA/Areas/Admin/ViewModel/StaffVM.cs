namespace DRAMELIA.Areas.Admin.ViewModel
{
    // A staff member is made from the same fields as a vendor, plus the sections they may manage.
    public class StaffVM : VendorVM
    {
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
