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
                        ApiLock = c.String(maxLength: 20),
                        ApiName = c.String(nullable: false, maxLength: 255),
                        BaseUrl = c.Boolean(nullable: false),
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
                        Heartbeat_UtcDate = c.DateTime(nullable: false),
                        Metering_UtcDate = c.DateTime(nullable: false),
                        CriticalProcess_UtcDate = c.DateTime(nullable: false),
                        StatisticLog_UtcDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.Meetings",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ServiceTag = c.String(maxLength: 100),
                        Name = c.String(nullable: false),
                        NameFr = c.String(maxLength: 100),
                        CreateOn = c.DateTime(nullable: false),
                        Jvb = c.String(nullable: false),
                        Status = c.Boolean(nullable: false),
                        LastUpdate = c.DateTime(nullable: false),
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
                        Name = c.String(nullable: false, maxLength: 255),
                        ServiceTag = c.String(nullable: false, maxLength: 255),
                        EndPointType = c.String(nullable: false, maxLength: 255),
                        Description = c.String(nullable: false, maxLength: 255),
                        CreateOn = c.DateTime(),
                        Status = c.Boolean(nullable: false),
                        VutState = c.Boolean(nullable: false),
                        LastUpdate = c.DateTime(nullable: false),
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
                        HostJid = c.String(nullable: false),
                        Email = c.String(maxLength: 100),
                        LockState = c.Boolean(nullable: false),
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
