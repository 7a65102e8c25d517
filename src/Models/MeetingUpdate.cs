/*
 * Input shape for editing a meeting, carrying a plain-text title and participant updates keyed by
 * Id; the length attributes bound the incoming plain text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralvivia.PEXIP.Api.Models
{
    public class MeetingUpdate
    {
        public Guid Id { get; set; }
        [StringLength(100)]
        public string ReferenceNo { get; set; }
        [Required]
        [StringLength(100)]
        public string Title { get; set; }
        public string Template { get; set; }
        [Required]
        public DateTime NotBefore { get; set; }
        [StringLength(400)]
        public string NotBeforeRedirect { get; set; }
        public ICollection<ParticipantUpdate> Participants { get; set; }
    }
}
