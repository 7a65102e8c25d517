/*
 * Caps Meetings.NotBeforeRedirect at 400 characters and indexes the ReferenceNo columns of
 * Meetings and Participants.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0104 : DbMigration
    {
        public override void Up()
        {
            // Shrinking the column to 400 characters fails if any existing value is longer than
            // that.
            AlterColumn("dbo.Meetings", "NotBeforeRedirect", c => c.String(nullable: false, maxLength: 400));
            CreateIndex("dbo.Meetings", "ReferenceNo");
            CreateIndex("dbo.Participants", "ReferenceNo");
        }
        
        /// <summary>
        /// Drops both indexes before restoring the unlimited column length.
        /// </summary>
        public override void Down()
        {
            DropIndex("dbo.Participants", new[] { "ReferenceNo" });
            DropIndex("dbo.Meetings", new[] { "ReferenceNo" });
            AlterColumn("dbo.Meetings", "NotBeforeRedirect", c => c.String(nullable: false));
        }
    }
}
