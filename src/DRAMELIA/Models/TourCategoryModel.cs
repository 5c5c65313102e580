using System;

namespace DRAMELIA.Models
{
    public class TourCategoryModel
    {
        public enum Category { Adventure, Beach, Cultural, Family, Honeymoon, Religious }

        public static string PackageCategory_Translate(string category)
        {
            Category value;
            return Enum.TryParse(category, out value) ? value.ToString() : category;
        }
    }
}
