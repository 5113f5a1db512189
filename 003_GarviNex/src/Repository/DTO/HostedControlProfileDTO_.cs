/*
 * Data holder for one hosted control profile, including its id, author, SCVersion, dates, download
 * count and XML text; its string properties start empty rather than null.
 */
using System;

namespace GarviNex.Repository.DTO
{
    public class HostedControlProfileDTO_
    {
        public string ProfileName { get; set; } = "";
        public int HostedControlProfileId { get; set; }
        public string Author { get; set; }  = "";

        public string SCVersion { get; set; } = "";

        public DateTime UpdateDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Downloads { get; set; }

        public string XML { get; set; } = "";
    }
}
