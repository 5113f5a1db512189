/*
 * Full hosted control profile for the API, adding visibility flags, origin and the profile XML
 * body to the header fields. The two static methods copy field by field between this DTO and the
 * HostedControlProfile model. The author goes through ProfileAuthorDTO's converters.
 */
using AlvoTro.Api.Models;

namespace AlvoTro.Api.DTO
{
    public class HostedControlProfileDTO : HostedControlProfileHeaderDTO
    {
        public bool Hidden { get; set; }
        public HostedControlProfileVisibility Visibility { get; set; }

        public Guid Origin { get; set; } = Guid.Empty;

        public string XML { get; set; } = "";

        /// <summary>
        /// Author is converted with no null check; the model initialises it to ProfileAuthor.None.
        /// </summary>
        public static HostedControlProfileDTO FromHostedControlProfile(HostedControlProfile o)
        {
            return new HostedControlProfileDTO()
            {
                HostedControlProfileId = o.HostedControlProfileId,
                ProfileName = o.ProfileName,
                Author = ProfileAuthorDTO.ToProfileAuthorDTO(o.Author),
                Description = o.Description,
                Hidden = o.Hidden,
                UpdateDate = o.UpdateDate,
                CreatedDate = o.CreatedDate,
                SCVersion = o.SCVersion,
                Version = o.Version,
                Revision = o.Revision,
                Visibility = o.Visibility,
                Origin = o.Origin,
                Downloads = o.Downloads,
                XML = o.XML
            };
        }

        /// <summary>
        /// A null Author becomes the shared ProfileAuthor.None instance rather than a new author
        /// object.
        /// </summary>
        public static HostedControlProfile ToHostedControlProfile(HostedControlProfileDTO o)
        {
            return new HostedControlProfile()
            {
                HostedControlProfileId = o.HostedControlProfileId,
                ProfileName = o.ProfileName,
                Author = o.Author == null ? ProfileAuthor.None : ProfileAuthorDTO.ToProfileAuthor(o.Author),
                Description = o.Description,
                Hidden = o.Hidden,
                UpdateDate = o.UpdateDate,
                CreatedDate = o.CreatedDate,
                SCVersion = o.SCVersion,
                Version = o.Version,
                Revision = o.Revision,
                Visibility = o.Visibility,
                Origin = o.Origin,
                Downloads = o.Downloads,
                XML = o.XML
            };
        }
    }
}
