/*
 * Checks that the home page lists only active blogs, newest first, using rows written straight
 * into the database and the HTML the site returns.
 */
using Xunit;

namespace DRAMELIA.Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomeListsActiveBlogsNewestFirst()
        {
            string older = Site.Unique("older"), newer = Site.Unique("newer"), hidden = Site.Unique("hidden");
            var text = "A blog description of twenty characters or more";
            Site.Insert("Blogs", new { Title = older, Description = text, IsActive = true, CreatedAt = DateTime.Now.AddDays(1) });
            Site.Insert("Blogs", new { Title = newer, Description = text, IsActive = true, CreatedAt = DateTime.Now.AddDays(2) });
            // The hidden blog is the newest of the three, so its absence comes from the IsActive
            // filter and not from ordering; newer, a day after older, must come above it.
            Site.Insert("Blogs", new { Title = hidden, Description = text, IsActive = false, CreatedAt = DateTime.Now.AddDays(3) });
            var page = new Browser().Get("/");
            Assert.Contains(older, page);
            Assert.True(page.IndexOf(newer) < page.IndexOf(older));
            Assert.DoesNotContain(hidden, page);
        }
    }
}
