/*
 * Packages describes a plan with a price, optional length in days and optional caps on offers and
 * ads, and links to the vendor assignments that use it; PackageRequest holds the same limit fields
 * under a Title, without a price.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace DRAMELIA.Models.Package
{
    public class Packages : BaseModel
    {
        public Packages()
        {
            // New packages start active; EF overwrites this default with the stored value on load.
            this.IsActive = true;
        }
        public string Name { get; set; }
        public int Price { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// IsLimited and AdLimit are flags beside the nullable MaxOfferLimit and MaxAdLimit;
        /// nothing here requires a maximum to be set when its flag is true.
        /// </summary>
        public bool IsLimited { get; set; }
        public int? Days { get; set; }
        public int? MaxOfferLimit { get; set; }
        public bool AdLimit { get; set; }
        public int? MaxAdLimit { get; set; }
        public bool ShowToAll { get; set; }


        //ForiegnKeys
        public virtual ICollection<VendorPackages> VendorPackagesProxyList { get; set; }
    }
    public class PackageRequest :BaseModel
    {
        public string Title { get; set; }
        public bool IsLimited { get; set; }
        public int? MaxOfferLimit { get; set; }
        public bool AdLimit { get; set; }
        public int? MaxAdLimit { get; set; }
        public int? Days { get; set; }
    }
}
