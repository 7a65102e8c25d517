/*
 * Lets Meetings.NotBeforeRedirect be null while keeping its 400-character cap.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0105 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Meetings", "NotBeforeRedirect", c => c.String(maxLength: 400));
        }
        
        public override void Down()
        {
            // Making the column required again fails if any meeting has a null value by then.
            AlterColumn("dbo.Meetings", "NotBeforeRedirect", c => c.String(nullable: false, maxLength: 400));
        }
    }
}
