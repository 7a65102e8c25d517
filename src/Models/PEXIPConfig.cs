/*
 * Stored credential record holding a required username and password, one row per entry in the
 * PEXIPConfig table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Ralvivia.PEXIP.Api.Models
{
    [Table("PEXIPConfig")]
    public class PEXIPConfig
    {
        private Guid? guid;

        [Key]
        public Guid Id
        {
            get
            {
                // Generates an Id with Guid.NewGuid on first read unless one was set, so a new
                // entry has a key before it is saved.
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

        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
