/*
 * Database entity for a preallocated room in the RoomStock table, owned by a customer and holding
 * the management host, the resource URL, and the host and guest meeting URLs. A room is linked to
 * a meeting through AssignedMeeting and AssignmentTime, and it carries separate MarkForDeletion
 * and Deleted flags.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("RoomStock")]
    public class StockRoom
    {
        private Guid? guid;

        private DateTime? dateCreated;

        [Key]
        public Guid Id
        {
            get
            {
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

        [JsonIgnore]
        [Required]
        public Customer Customer { get; set; }

        /// <summary>
        /// NotMapped, so this value is never stored; the Customer link is what persists.
        /// </summary>
        [NotMapped]
        [StringLength(20)]
        public string CustomerCode { get; set; }

        [StringLength(255)]
        [Required]
        public string ManagementHost { get; set; }

        [StringLength(255)]
        [Required]
        public string ResourceUrl { get; set; }

        [StringLength(255)]
        [Required]
        public string MeetingHostUrl { get; set; }

        [StringLength(255)]
        [Required]
        public string MeetingGuestUrl { get; set; }

        public virtual Meeting AssignedMeeting { get; set; }

        /// <summary>
        /// Nullable, so an unassigned room can have no assignment time.
        /// </summary>
        public DateTime? AssignmentTime { get; set; }

        public bool MarkForDeletion { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// As in Meeting, reads before a value is set return the current local time.
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                if (!this.dateCreated.HasValue)
                    return DateTime.Now;
                return this.dateCreated.Value;
            }
            set
            {
                this.dateCreated = value;
            }
        }
    }
}
