/*
 * Copies the seven profile fields between this transfer object and the HostedControlProfile model
 * in either direction, one field at a time, with no checks or conversion. The defaults give empty
 * strings, an author of ProfileAuthor.None and zero downloads, so an object that was never filled
 * in still converts without nulls in its strings.
 */
using AlvoTro.Api.Models;
using System;

namespace AlvoTro.Api.DTO
{
    public class BaseControlProfileDTO : BaseDTO
    {
        public string ProfileName { get; set; } = "";
        public ProfileAuthor Author { get;set;} = ProfileAuthor.None;
        public DateTime UpdateDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string SCVersion { get; set; } = "";
        public int Downloads { get; set; } = 0;
        public string XML { get;set; } = "";

        /// <summary>
        /// Builds a new model on each call and validates nothing, unlike the derived store version.
        /// </summary>
        public HostedControlProfile ToHostedControlProfile()
        {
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

        public static BaseControlProfileDTO FromHostedControlProfile(HostedControlProfile obj)
        {
            return new BaseControlProfileDTO()
            {
                ProfileName = obj.ProfileName,
                Author = obj.Author,
                UpdateDate = obj.UpdateDate,
                CreatedDate = obj.CreatedDate,
                SCVersion = obj.SCVersion,
                Downloads = obj.Downloads,
                XML = obj.XML
            };
        }
    }
}
