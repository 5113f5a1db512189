/*
 * Adds a file name, a relative path and a loaded Profile to the stored profile fields. Description
 * and Version read through Profile and give "" while it is null; a write made while it is null is
 * dropped.
 */
using AlvoTro.SCXML;
using AlvoTro.Utility;

#pragma warning disable CS8618

namespace AlvoTro.Models
{
    public class LocalControlProfile : ControlProfileBase
    {
        public Profile? Profile { get; set; }
        private Profile? _profile = null;
        public string Description { get { return Profile?.Description ?? ""; } set { if (Profile != null) 
                    Profile.Description = value; 
            } }
        public string Version { get { return Profile?.Version ?? ""; } set { if (Profile != null) 
                    Profile.Version= value; 
            } }
        public string FileName { get; set; } = "";
        public string RelativePath { get; set; } = "";
    }
}
