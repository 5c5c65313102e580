using System.Web.Mvc;

namespace ValnoVel.Areas.Tours
{
    public class ToursAreaRegistration : AreaRegistration
    {
        public override string AreaName { get { return "Tours"; } }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute("Tours_default", "Tours/{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
