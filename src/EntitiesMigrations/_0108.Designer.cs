namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class _0108 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(_0108));
        
        string IMigrationMetadata.Id
        {
            get { return "202102051519362_0108"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
