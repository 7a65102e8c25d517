/*
 * Maps the API models to the database named by the ApiDBContext connection string, creating that
 * database when it is absent. Lazy loading and proxies are off, so entities are plain objects and
 * navigation properties load only when asked for. Meeting and StockRoom share an optional
 * one-to-one link, and a Participant always belongs to a Meeting.
 */
using Ralvivia.PEXIP.Api.Models;
using System;
using System.Data.Entity;

namespace Ralvivia.PEXIP.Api.DB
{
    public class ApiDBContext : DbContext
    {
        public ApiDBContext() : base("name=ApiDBContext")
        {
            // Navigation properties such as Customer stay null unless loaded explicitly, though
            // filters like rs.Customer.Code still work because they run as SQL.
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
            // The initializer creates the database only when none exists and never alters an
            // existing schema.
            Database.SetInitializer(new CreateDatabaseIfNotExists<ApiDBContext>());
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (modelBuilder == null)
            {
                throw new ArgumentNullException("modelBuilder");
            }

            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<StockRoom>()
                .HasKey(t => t.Id)
                .HasOptional(t => t.AssignedMeeting);
            // WithOptionalPrincipal makes Meeting the principal, so the key column linking the two
            // lives on the StockRoom side.
            modelBuilder.Entity<Meeting>()
                .HasKey(t => t.Id)
                .HasOptional(q => q.AssignedRoom)
                .WithOptionalPrincipal(p => p.AssignedMeeting);
            // A participant cannot be saved without a meeting.
            modelBuilder.Entity<Participant>()
                .HasKey(t => t.Id)
                .HasRequired(q => q.Meeting);
            modelBuilder.Entity<PEXIPConfig>()
                .HasKey(t => t.Id);
        }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.Customer> Customers { get; set; }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.Meeting> Meetings { get; set; }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.StockRoom> RoomStock { get; set; }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.Participant> Participants { get; set; }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.HealthStatus> HealthStatus { get; set; }

        public System.Data.Entity.DbSet<Ralvivia.PEXIP.Api.Models.PEXIPConfig> PEXIPConfig { get; set; }
    }
}
