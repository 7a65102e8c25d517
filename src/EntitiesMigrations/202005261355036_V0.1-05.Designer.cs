namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class V0105 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V0105));
        
        string IMigrationMetadata.Id
        {
            get { return "202005261355036_V0.1-05"; }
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
