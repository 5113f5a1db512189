/*
 * Adds validation before a profile becomes a HostedControlProfile. Validate throws
 * InvalidModelException at the first rule that fails, and ToHostedControlProfile runs it before
 * copying the fields.
 */
using AlvoTro.Api.Models;
using System;

namespace AlvoTro.Api.DTO
{
    public class StoreControlProfileDTO : BaseControlProfileDTO
    {
        /// <summary>
        /// Returns true or throws; it never returns false. The checks run in order, so only the
        /// first broken rule is reported.
        /// </summary>
        public bool Validate()
        {
            bool valid = true;

            if (ProfileName.Length < 5 || ProfileName.Length > 30) {
                throw new InvalidModelException("Profile name must be between 5 and 30 characters long");
            }

            // The bounds are inclusive: a 16-character author name passes and 17 characters fail.
            if (Author.Name.Length < 5 || Author.Name.Length > 16)
            {
                throw new InvalidModelException("Author name must be between 5 and 16 characters long");
            }

            // Only timestamps later than UTC now are rejected, so a default, unset date still
            // passes.
            if (UpdateDate > DateTime.UtcNow)
            {
                throw new InvalidModelException("Invalid update date");
            }

            if (CreatedDate > DateTime.UtcNow)
            {
                throw new InvalidModelException("Invalid created date");
            }

            if (String.IsNullOrEmpty(SCVersion))
            {
                throw new InvalidModelException("Invalid Star Citizen version");
            }

            if(String.IsNullOrEmpty(XML))
            {
                throw new InvalidModelException("Control profile xml is invalid");
            }

            return valid;
        }

        /// <summary>
        /// Hides the base method rather than overriding it, so a call through a
        /// BaseControlProfileDTO reference skips validation.
        /// </summary>
        public new HostedControlProfile ToHostedControlProfile()
        {
            Validate();

            return new HostedControlProfile()
            {
                ProfileName = ProfileName,
                Author = Author,
                UpdateDate = UpdateDate,
                CreatedDate = CreatedDate,
                SCVersion = SCVersion,
                Downloads = Downloads,
                XML = XML
            };
        }
    }
}
