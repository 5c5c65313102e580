/*
 * EF6 migration whose Up and Down are both empty, so applying or reverting it leaves the schema
 * unchanged.
 */
using System.Data.Entity.Migrations;

namespace DRAMELIA.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class sosslidertexts : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
