namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.0")]
    public sealed partial class V0107 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V0107));
        
        string IMigrationMetadata.Id
        {
            get { return "202102041427306_V0107"; }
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
