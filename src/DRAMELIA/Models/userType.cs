/*
 * Names the five kinds of user the application distinguishes.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace DRAMELIA.Models
{
    public enum userType { admin, vendor, customer, staff, vendorEmployee };


}
