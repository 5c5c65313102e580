/*
 * Signs users in through the site's login form with a Browser and checks what follows. An
 * administrator reaches the dashboard with its counts and notification script, a wrong password
 * gives back the form with an error and no application cookie, and after logging out the admin
 * area sends the browser to login.
 */
using Xunit;

namespace DRAMELIA.Tests
{
    public class AccountTests
    {
        [Fact]
        public void AdminSignsInAndSeesDashboardCounts()
        {
            var name = Site.Unique("admin");
            var admin = Site.AddUser(name, 0);
            // The expected Staff 2 and Blog 1 depend on the dashboard counting only rows linked to
            // this admin, since other tests add staff and blogs of their own.
            Site.AddUser(Site.Unique("staff"), 3, createdBy: admin);
            Site.AddUser(Site.Unique("staff"), 3, createdBy: admin);
            Site.Insert("Blogs", new { Title = "t", Description = "A blog description of twenty characters", IsActive = true, CreatedAt = DateTime.Now, UserId = admin });
            var b = new Browser();
            b.Post("/Account/Login", b.Get("/Account/Login"), ("UserName", name), ("Password", "Secret1!"));
            Assert.Equal("/Admin/Admin", b.Location);
            var page = b.Get("/Admin/Admin/Index");
            Assert.Contains("<td id=\"Staff\">2</td>", page);
            Assert.Contains("<td id=\"Blog\">1</td>", page);
            Assert.Contains("/signalr/poll", page);
            Assert.Contains("id=\"notification-count\"", page);
        }

        [Fact]
        public void WrongPasswordShowsErrorAndSetsNoCookie()
        {
            var name = Site.Unique("cust");
            Site.AddUser(name, 2);
            var b = new Browser();
            var page = b.Post("/Account/Login", b.Get("/Account/Login"), ("UserName", name), ("Password", "Wrong1!"));
            Assert.Contains("Invalid login attempt.", page);
            Assert.DoesNotContain(b.Cookies.GetAllCookies(), c => c.Name.Contains("ApplicationCookie"));
        }

        [Fact]
        public void LogOutEndsTheSession()
        {
            var b = Site.SignIn(Site.AddUserName(0));
            b.Get("/Account/LogOut");
            Assert.Equal("/", b.Location);
            // This page now redirects to login, which shows the sign-out removed the
            // authentication cookie.
            b.Get("/Admin/Admin/Index");
            Assert.StartsWith("/Account/Login", b.Location);
        }
    }
}
