/*
 * Carries a profile author's id, name and client id across the API. Two static methods copy these
 * three fields each way.
 */
using AlvoTro.Api.Models;

namespace AlvoTro.Api.DTO
{
    public class ProfileAuthorDTO : BaseDTO
    {
        public string Name { get; set; } = "";

        public int ProfileAuthorId { get; set; }

        public Guid ClientId { get; set; } = Guid.Empty;

        /// <summary>
        /// Hidden is not part of the DTO, so the returned author keeps its default.
        /// </summary>
        public static ProfileAuthor ToProfileAuthor(ProfileAuthorDTO o)
        {
            return new ProfileAuthor()
            {
                ProfileAuthorId = o.ProfileAuthorId,
                Name = o.Name,
                ClientId = o.ClientId
            };
        }

        /// <summary>
        /// Dereferences o without a check, so a null author throws here.
        /// </summary>
        public static ProfileAuthorDTO ToProfileAuthorDTO(ProfileAuthor o)
        {
            return new ProfileAuthorDTO()
            {
                ProfileAuthorId = o.ProfileAuthorId,
                Name = o.Name,
                ClientId = o.ClientId
            };
        }
    }
}
