using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralvivia.PEXIP.Api.Models
{
    /// <summary>
    /// Incoming shape for a new meeting; the participants carry no Id yet.
    /// </summary>
    public class MeetingOrder
    {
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
        public ICollection<ParticipantOrder> Participants { get; set; }
    }
}
