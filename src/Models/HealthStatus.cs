/*
 * Entity for the HealthStatus table that records when each of three outside systems last sent a
 * heartbeat, and works out from those times whether the service is healthy. Id and DateCreated
 * supply values when read unset. DatabaseConnectivity and OverallStatus are not stored.
 * OverallStatus is true only when database connectivity holds and all three heartbeats fall inside
 * the last HeartbeatWindowMinutes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("HealthStatus")]
    public class HealthStatus
    {
        /// <summary>
        /// How recent each heartbeat must be for the service to count as healthy.
        /// </summary>
        public const int HeartbeatWindowMinutes = 15;

        private Guid? guid;

        private DateTime? dateCreated;

        private bool databaseConnectivity = true;

        [Key]
        public Guid Id
        {
            get
            {
                // The Guid is fixed on first read, so later reads return that same value until the
                // setter replaces it.
                if (!this.guid.HasValue)
                {
                    // First access; generate Guid.
                    this.guid = Guid.NewGuid();
                }
                return this.guid.Value;
            }
            set
            {
                this.guid = value;
            }
        }

        public DateTime? LastMeetingPlatformHeartbeet { get; set; }

        public DateTime? LatestNewStockScheduleHeartbeet { get; set; }

        public DateTime? LatestCleanupRoomScheduleHeartbeet { get; set; }

        public DateTime DateCreated
        {
            get
            {
                // While unset, each read returns the current local time anew rather than one fixed
                // value.
                if (!this.dateCreated.HasValue)
                    return DateTime.Now;
                return this.dateCreated.Value;
            }
            set
            {
                this.dateCreated = value;
            }
        }

        [NotMapped]
        public bool DatabaseConnectivity
        {
            get { return this.databaseConnectivity; }
            set { this.databaseConnectivity = value; }
        }

        [NotMapped]
        public bool OverallStatus
        {
            get
            {
                return this.DatabaseConnectivity
                    && IsRecent(this.LastMeetingPlatformHeartbeet)
                    && IsRecent(this.LatestNewStockScheduleHeartbeet)
                    && IsRecent(this.LatestCleanupRoomScheduleHeartbeet);
            }
        }

        private static bool IsRecent(DateTime? heartbeat)
        {
            // The heartbeat must be strictly later than now minus 15 minutes, in local time: at
            // 12:00 a heartbeat at 11:50 counts, while one at 11:40 or a null does not.
            return heartbeat.HasValue && heartbeat.Value > DateTime.Now.AddMinutes(-HeartbeatWindowMinutes);
        }
    }
}
