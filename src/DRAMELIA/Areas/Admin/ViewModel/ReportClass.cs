namespace DRAMELIA.Areas.Admin.ViewModel
{
    public class ReportClass
    {
        public string EUserName { get; set; }
        public int? Amount { get; set; }
        public int Sales { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
    }
}
