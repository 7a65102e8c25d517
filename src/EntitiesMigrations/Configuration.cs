/*
 * Migrations for ApiDBContext must be written explicitly and live in EntitiesMigrations; the empty
 * Seed inserts no data.
 */
using Ralvivia.PEXIP.Api.DB;

namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<ApiDBContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "EntitiesMigrations";
        }

        protected override void Seed(ApiDBContext context)
        {
        }
    }
}
