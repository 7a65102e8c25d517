/*
 * Flat projection of a meeting's identifier, reference number, start time and creation time, with
 * no encrypted fields.
 */
using System;

namespace Ralvivia.PEXIP.Api.Models
{
    public class MeetingRow
    {
        public Guid Id { get; set; }
        public string ReferenceNo { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
