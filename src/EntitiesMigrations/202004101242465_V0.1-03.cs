/*
 * Makes the three HealthStatus heartbeat columns nullable, and Down makes them required again.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0103 : DbMigration
    {
        public override void Up()
        {
            // Only nullability changes here, and the column type stays DateTime.
            AlterColumn("dbo.HealthStatus", "LastMeetingPlatformHeartbeet", c => c.DateTime());
            AlterColumn("dbo.HealthStatus", "LatestNewStockScheduleHeartbeet", c => c.DateTime());
            AlterColumn("dbo.HealthStatus", "LatestCleanupRoomScheduleHeartbeet", c => c.DateTime());
        }
        
        /// <summary>
        /// Down fails if any of these columns holds a null by then, because SQL Server cannot make
        /// a column that holds nulls NOT NULL.
        /// </summary>
        public override void Down()
        {
            AlterColumn("dbo.HealthStatus", "LatestCleanupRoomScheduleHeartbeet", c => c.DateTime(nullable: false));
            AlterColumn("dbo.HealthStatus", "LatestNewStockScheduleHeartbeet", c => c.DateTime(nullable: false));
            AlterColumn("dbo.HealthStatus", "LastMeetingPlatformHeartbeet", c => c.DateTime(nullable: false));
        }
    }
}
