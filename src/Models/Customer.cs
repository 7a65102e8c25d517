/*
 * Entity for the Customers table, with one row per API caller. It holds the caller's key, whether
 * it may use the management API, and its per-customer meeting settings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("Customers")]
    public class Customer
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Unique, because ApiSecurityHelper finds the caller by matching this value exactly.
        /// </summary>
        [Required]
        [StringLength(255)]
        [Index(IsUnique = true)]
        public string ApiKey { get; set; }

        public bool ManagementAPI { get; set; }

        public int RoomPoolSize { get; set; }

        public string DefaultView { get; set; }

        public bool EnableChat { get; set; }

        public bool EnableOverlayText { get; set; }

        public int MaxCallRateIncoming { get; set; }

        public int MaxCallRateOutgoing { get; set; }
    }
}
