namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class V0101 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V0101));
        
        string IMigrationMetadata.Id
        {
            get { return "202004101236278_V0.1-01"; }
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
