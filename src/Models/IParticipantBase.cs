/*
 * Defines a common shape for participant models: three read-write properties for a name, a host
 * flag and a reference number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Ralvivia.PEXIP.Api.Models
{
    public interface IParticipantBase
    {
        String Name { get; set; }
        Boolean IsHost { get; set; }
        String ReferenceNo { get; set; }
    }
}
