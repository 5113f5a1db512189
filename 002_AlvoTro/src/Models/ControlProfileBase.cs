/*
 * Stores a profile's name, version, timestamps and XML text, keyed by HostedControlProfileId
 * through the [Key] attribute; every string starts empty rather than null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AlvoTro.Models
{
    public class ControlProfileBase
    {
        [Key]
        public int HostedControlProfileId { get; set; }
        public string ProfileName { get; set; } = "";
        public string SCVersion { get; set; } = "";
        public DateTime CreatedDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string XML { get; set; } = "";
    }
}
