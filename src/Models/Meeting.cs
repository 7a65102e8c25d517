/*
 * Database entity for a scheduled meeting in the Meetings table, linking a customer, its
 * participants and an optionally assigned room. The order constructor copies the order's fields
 * and encrypts the title, and each participant's name through Participant, passing the owning
 * record's Id string as the key argument. Decrypt reverses this in place after loading, and
 * RemoveEncryptedFields blanks the same fields instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Ralvivia.PEXIP.Api.Security;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("Meetings")]
    public class Meeting
    {
        /// <summary>
        /// Backing value for Id; stays null until the first read or an explicit set.
        /// </summary>
        private Guid? guid;

        private DateTime? dateCreated;

        public Meeting()
        {
        }

        public Meeting(MeetingOrder input, Customer c)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            this.ReferenceNo = input.ReferenceNo;
            // Reading Id here generates it, so the title is tied to this record's Id; changing Id
            // afterwards would make Decrypt use a different key.
            this.Title = Encryption.Encrypt(input.Title, this.Id.ToString());
            this.Customer = c;
            this.Participants = new List<Participant>();
            this.NotBefore = input.NotBefore;
            this.Template = input.Template;
            this.NotBeforeRedirect = input.NotBeforeRedirect;
            this.Deleted = false;
            // Each order participant becomes a new Participant with its own Id, so each name is
            // encrypted under that participant's Id, not the meeting's; input.Participants must be
            // non-null.
            foreach (var p in input.Participants)
            {
                this.Participants.Add(new Participant(p));
            }
        }

        [Key]
        public Guid Id
        {
            get
            {
                if (!this.guid.HasValue)
                {
                    // First access; generate Guid.
                    this.guid = SecureGuid.CreateCryptographicallySecureRandomRFC4122Guid();
                }
                return this.guid.Value;
            }
            set
            {
                this.guid = value;
            }
        }

        [Index("IX_ReferenceNo")]
        [StringLength(100)]
        public string ReferenceNo { get; set; }

        [Required]
        public string Title { get; set; }

        [StringLength(100)]
        public string Template { get; set; }

        [JsonIgnore]
        [Required]
        public Customer Customer { get; set; }

        [Required]
        public ICollection<Participant> Participants { get; set; }

        [JsonIgnore]
        public virtual StockRoom AssignedRoom { get; set; }

        [Required]
        public DateTime NotBefore { get; set; }

        [StringLength(400)]
        public string NotBeforeRedirect { get; set; }

        [JsonIgnore]
        public bool Deleted { get; set; }

        /// <summary>
        /// Until a value is set, every read returns the current local time, so the value moves on
        /// between reads.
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

        internal void Decrypt()
        {
            this.Title = Encryption.Decrypt(this.Title, this.Id.ToString());
            foreach (var h in this.Participants)
            {
                h.Decrypt();
            }
        }

        /// <summary>
        /// Sets the title and every participant name to null without decrypting them.
        /// </summary>
        internal void RemoveEncryptedFields()
        {
            this.Title = null;
            foreach (var h in this.Participants)
            {
                h.Name = null;
            }
        }
    }
}
