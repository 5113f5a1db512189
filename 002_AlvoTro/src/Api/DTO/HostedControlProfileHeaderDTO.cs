/*
 * Summary view of a hosted control profile without the XML body, used by the full DTO as its base.
 * It maps to and from the HostedControlProfile model field by field. Author is exchanged as a
 * ProfileAuthorDTO in both directions.
 */
using AlvoTro.Api.Models;

namespace AlvoTro.Api.DTO
{
    public class HostedControlProfileHeaderDTO : BaseDTO
    {
        public string ProfileName { get; set; } = "";

        public int HostedControlProfileId { get; set; }
        public string Description { get; set; } = "";
        public string SCVersion { get; set; } = "";
        public string Version { get; set; } = "";
        public System.DateTime UpdateDate { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public HostedControlProfileVisibility Visibility { get; set; }
        /// <summary>
        /// No initializer, so this stays null until assigned; ToHostedControlProfile maps null to
        /// ProfileAuthor.None.
        /// </summary>
        public ProfileAuthorDTO Author { get; set; }

        public int Revision { get; set; }
        public int Downloads { get; set; }

        /// <summary>
        /// Hidden, Origin and XML are not part of the header and are not copied.
        /// </summary>
        public static HostedControlProfileHeaderDTO FromHostedControlProfile(HostedControlProfile o)
        {
            return new HostedControlProfileHeaderDTO()
            {
                HostedControlProfileId = o.HostedControlProfileId,
                ProfileName = o.ProfileName,
                Description = o.Description,
                Author = ProfileAuthorDTO.ToProfileAuthorDTO(o.Author),
                UpdateDate = o.UpdateDate,
                CreatedDate = o.CreatedDate,
                SCVersion = o.SCVersion,
                Version = o.Version,
                Revision = o.Revision,
                Visibility = o.Visibility,
                Downloads = o.Downloads
            };
        }

        /// <summary>
        /// The model's Hidden, Origin, LinkId and XML keep their defaults because the header
        /// carries none of them.
        /// </summary>
        public static HostedControlProfile ToHostedControlProfile(HostedControlProfileHeaderDTO o)
        {
            return new HostedControlProfile()
            {
                HostedControlProfileId = o.HostedControlProfileId,
                ProfileName = o.ProfileName,
                Description = o.Description,
                Author = o.Author == null ? ProfileAuthor.None : ProfileAuthorDTO.ToProfileAuthor(o.Author),
                UpdateDate = o.UpdateDate,
                CreatedDate = o.CreatedDate,
                SCVersion = o.SCVersion,
                Version = o.Version,
                Revision = o.Revision,
                Visibility = o.Visibility,
                Downloads = o.Downloads
            };
        }
    }
}
