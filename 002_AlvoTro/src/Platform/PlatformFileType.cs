/*
 * Describes file-dialog filters as groups of extension and MIME type pairs, and declares the
 * exception type for profile validation failures. XmlFiles returns a new one-element array on each
 * call. Its single group holds only the type "xml" with "application/xml" and is titled "Xml
 * files" unless a title is passed.
 */
using AlvoTro.Config;
using System;
using System.IO.Compression;
using System.Xml;

namespace AlvoTro.Platform
{
    public class HostedControlProfileValidationException : Exception
    {
        /// <summary>
        /// Passes the message unchanged to Exception.
        /// </summary>
        public HostedControlProfileValidationException(string s) : base(s)
        {
        }
    }

    public class PlatformFileType
    {
        public string Extension { get; set; }
        public string MimeType { get; set; }

        public PlatformFileType(string extension, string mimetype)
        {
            Extension = extension;
            MimeType = mimetype;
        }
    }

    public class PlatformFileTypeGroup
    {
        public string Title { get; set; } = string.Empty;
        public PlatformFileType[] FileTypes { get; set; } = Array.Empty<PlatformFileType>();

        public static PlatformFileTypeGroup[] XmlFiles(string title = "Xml files")
        {
            return new PlatformFileTypeGroup[]
            {
                new PlatformFileTypeGroup()
                {
                    Title = title,
                    FileTypes = new[] { new PlatformFileType("xml", "application/xml") }
                }
            };
        }
    }
}
