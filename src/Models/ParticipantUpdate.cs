/*
 * Participant input for a meeting update, like the order input but also carrying the Id of an
 * existing participant.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Ralvivia.PEXIP.Api.Models
{
    public class ParticipantUpdate : IParticipantBase
    {
        public Guid Id { get; set; }
        [StringLength(100)]
        public string ReferenceNo { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        public bool IsHost { get; set; }
    }
}
