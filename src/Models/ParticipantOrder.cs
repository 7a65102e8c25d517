/*
 * Participant input for a new meeting order; the name is required and at most 100 characters
 * before encryption.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Ralvivia.PEXIP.Api.Models
{
    public class ParticipantOrder : IParticipantBase
    {
        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        public bool IsHost { get; set; }

        [StringLength(100)]
        public string ReferenceNo { get; set; }
    }
}
