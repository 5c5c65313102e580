/*
 * EF6 migration that creates the dbo.SliderTexts table, linked through an optional UserId to
 * dbo.AspNetUsers, and removes it again on rollback.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;

namespace DRAMELIA.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class sliderText3 : DbMigration
    {
        public override void Up()
        {
            // UserId allows null, so a slider text row can exist without a user, while BannerText
            // is required and capped at 100 characters at the column level.
            CreateTable(
                "dbo.SliderTexts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        BannerText = c.String(nullable: false, maxLength: 100),
                        UserId = c.String(maxLength: 128),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.UserId);
        }
        
        public override void Down()
        {
            // Undoes Up in reverse: the foreign key and the UserId index are removed before the
            // table they belong to.
            DropForeignKey("dbo.SliderTexts", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.SliderTexts", new[] { "UserId" });
            DropTable("dbo.SliderTexts");
        }
    }
}
