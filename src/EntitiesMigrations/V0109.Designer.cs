namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class V0109 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V0109));
        
        string IMigrationMetadata.Id
        {
            get { return "202102051528487_V0109"; }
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
