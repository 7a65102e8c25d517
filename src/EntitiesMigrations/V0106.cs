/*
 * Adds the DefaultView, EnableChat and EnableOverlayText columns to Customers, and Down drops them
 * in reverse order.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0106 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Customers", "DefaultView", c => c.String());
            // EnableChat and EnableOverlayText are required booleans, while DefaultView may be
            // null and has no length cap.
            AddColumn("dbo.Customers", "EnableChat", c => c.Boolean(nullable: false));
            AddColumn("dbo.Customers", "EnableOverlayText", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "EnableOverlayText");
            DropColumn("dbo.Customers", "EnableChat");
            DropColumn("dbo.Customers", "DefaultView");
        }
    }
}
