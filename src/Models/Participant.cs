/*
 * Database entity for one meeting participant. The constructor copies any IParticipantBase input
 * and encrypts the name, using this participant's own Id string as the key argument; Decrypt
 * reverses that with the same Id. OnlineMeetingUrl is built on each read from the configured
 * public API base and the Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

using Ralvivia.PEXIP.Api.Security;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("Participants")]
    public class Participant : IParticipantBase
    {
        private Guid? guid;

        public Participant()
        {
        }

        public Participant(IParticipantBase input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            // The first read of Id happens here and fixes the key. ParticipantUpdate's Id is not
            // copied, so a new Id is generated even for update input.
            this.Name = Encryption.Encrypt(input.Name, this.Id.ToString());
            this.IsHost = input.IsHost;
            this.ReferenceNo = input.ReferenceNo;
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

        [Required]
        public string Name { get; set; }

        [Index("IX_ReferenceNo")]
        [StringLength(100)]
        public string ReferenceNo { get; set; }

        [JsonIgnore]
        [Required]
        public virtual Meeting Meeting { get; set; }

        [StringLength(400)]
        public string OnlineMeetingUrl
        {
            // Not stored in the database, just constructed
            get
            {
                // TrimEnd strips trailing slashes from the base, so a base ending in '/' still
                // yields a single slash before Api; the Id is written in the standard hyphenated
                // form.
                string fullUrl = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0}/Api/VMR/MeetingRedirect?KEY={1}", Ralvivia.PEXIP.Api.Properties.Settings.Default.PublicAPIUri.TrimEnd('/'), this.Id.ToString());
                return fullUrl;
            }
        }

        public bool IsHost { get; set; }

        internal void Decrypt()
        {
            this.Name = Encryption.Decrypt(this.Name, this.Id.ToString());
        }
    }
}
