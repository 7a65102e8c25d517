/*
 * Adds an optional SecureWinUser column to Customers, capped at 255 characters, and Down drops it.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0107 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Customers", "SecureWinUser", c => c.String(maxLength: 255));
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.Customers", "SecureWinUser");
        }
    }
}
