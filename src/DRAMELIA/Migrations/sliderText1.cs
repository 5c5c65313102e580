/*
 * EF6 migration with empty Up and Down methods, so applying or reverting it makes no schema
 * change.
 */
using System.Data.Entity.Migrations;

namespace DRAMELIA.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class sliderText1 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
