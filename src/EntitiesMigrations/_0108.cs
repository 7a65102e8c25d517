/*
 * Registers a migration step whose Up and Down both leave the schema unchanged.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class _0108 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
