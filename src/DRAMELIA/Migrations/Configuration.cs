using System.Data.Entity.Migrations;

namespace DRAMELIA.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    
    internal sealed class Configuration : DbMigrationsConfiguration<DRAMELIA.Models.ApplicationDbContext>
    {
        public Configuration()
        {
            // With automatic migrations off, every model change needs an explicit migration, or
            // the model and the database drift apart.
            AutomaticMigrationsEnabled = false;
        }

        /// <summary>
        /// Runs after each update to the latest migration, so any seed must be idempotent, for
        /// example with AddOrUpdate.
        /// </summary>
        protected override void Seed(DRAMELIA.Models.ApplicationDbContext context)
        {
            //  This method will be called after migrating to the latest version.

            //  You can use the DbSet<T>.AddOrUpdate() helper extension method 
            //  to avoid creating duplicate seed data.
        }
    }
}
