namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0109 : DbMigration
    {
        public override void Up()
        {
            // Id is not an identity, so the application must supply each guid. Username and
            // Password are required, and nothing limits the number of rows.
            CreateTable(
                "dbo.PEXIPConfig",
                c => new
                    {
                        Id = c.Guid(nullable: false, identity: false),
                        Username = c.String(nullable: false),
                        Password = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.PEXIPConfig");
        }
    }
}
