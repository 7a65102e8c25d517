namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class V0101 : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Customers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ApiKey = c.String(nullable: false, maxLength: 255),
                        Code = c.String(maxLength: 20),
                        ApiName = c.String(nullable: false, maxLength: 255),
                        ManagementAPI = c.Boolean(nullable: false),
                        RatelimitCallPerSecond = c.Int(nullable: false),
                        MinimumInterval = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ApiKey, unique: true);
            
            CreateTable(
                "dbo.HealthStatus",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        LastMeetingPlatformHeartbeet = c.DateTime(nullable: false),
                        LatestNewStockScheduleHeartbeet = c.DateTime(nullable: false),
                        LatestCleanupRoomScheduleHeartbeet = c.DateTime(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.Meetings",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ReferenceNo = c.String(maxLength: 100),
                        Title = c.String(nullable: false),
                        Template = c.String(maxLength: 100),
                        NotBefore = c.DateTime(nullable: false),
                        NotBeforeRedirect = c.String(nullable: false),
                        Deleted = c.Boolean(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        Customer_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Customers", t => t.Customer_Id, cascadeDelete: true)
                .Index(t => t.Customer_Id);
            
            CreateTable(
                "dbo.RoomStock",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ManagementHost = c.String(nullable: false, maxLength: 255),
                        ResourceUrl = c.String(nullable: false, maxLength: 255),
                        MeetingHostUrl = c.String(nullable: false, maxLength: 255),
                        MeetingGuestUrl = c.String(nullable: false, maxLength: 255),
                        AssignmentTime = c.DateTime(),
                        MarkForDeletion = c.Boolean(nullable: false),
                        Deleted = c.Boolean(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        Customer_Id = c.Int(nullable: false),
                        AssignedMeeting_Id = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Customers", t => t.Customer_Id, cascadeDelete: true)
                .ForeignKey("dbo.Meetings", t => t.AssignedMeeting_Id)
                .Index(t => t.Customer_Id)
                .Index(t => t.AssignedMeeting_Id);
            
            CreateTable(
                "dbo.Participants",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false),
                        ReferenceNo = c.String(maxLength: 100),
                        IsHost = c.Boolean(nullable: false),
                        Meeting_Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Meetings", t => t.Meeting_Id, cascadeDelete: true)
                .Index(t => t.Meeting_Id);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Participants", "Meeting_Id", "dbo.Meetings");
            DropForeignKey("dbo.Meetings", "Customer_Id", "dbo.Customers");
            DropForeignKey("dbo.RoomStock", "AssignedMeeting_Id", "dbo.Meetings");
            DropForeignKey("dbo.RoomStock", "Customer_Id", "dbo.Customers");
            DropIndex("dbo.Participants", new[] { "Meeting_Id" });
            DropIndex("dbo.RoomStock", new[] { "AssignedMeeting_Id" });
            DropIndex("dbo.RoomStock", new[] { "Customer_Id" });
            DropIndex("dbo.Meetings", new[] { "Customer_Id" });
            DropIndex("dbo.Customers", new[] { "ApiKey" });
            DropTable("dbo.Participants");
            DropTable("dbo.RoomStock");
            DropTable("dbo.Meetings");
            DropTable("dbo.HealthStatus");
            DropTable("dbo.Customers");
        }
    }
}
