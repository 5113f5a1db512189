/*
 * Models for the hosted-profile API. They cover a login request, the stored profile with its
 * author, and a generic usage record that stamps its creation time.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using AlvoTro.Models;
using System;

namespace AlvoTro.Api.Models
{
    public class QUAREBEXLoginRequest
    {
        public string Email { get; set; } = "";

        public string Password { get; set; } = "";

        /// <summary>
        /// Each new request gets a fresh GUID unless the caller overwrites it.
        /// </summary>
        public Guid ClientId { get; set; } = Guid.NewGuid();
    }

    public class HostedControlProfile : ControlProfileBase
    {
        public string Description { get; set; } = "";

        public int ProfileAuthorId { get; set; }
        public string Version { get; set; } = "0.0";
        public int Revision { get; set; } = 1;
        public Guid LinkId { get; set; } = Guid.Empty;

        public bool Hidden { get; set; }

        public HostedControlProfileVisibility Visibility { get; set; }

        public Guid Origin { get; set; }
        public int Downloads { get; set; }


        /// <summary>
        /// Defaults to the single shared None instance, so every profile created without an author
        /// points at the same object.
        /// </summary>
        public ProfileAuthor Author { get; set; } = ProfileAuthor.None;
    }

    public class ProfileAuthor
    {
        /// <summary>
        /// One static instance; changing its fields changes the author seen by every profile still
        /// holding it.
        /// </summary>
        public static ProfileAuthor None { get; private set; } = new();

        public string Name { get; set; } = "";
        [Key]
        public int ProfileAuthorId { get; set; }
        public bool Hidden { get; set; }

        public Guid ClientId { get; set; }
    }

    public class Usage<T> where T : new()
    {
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("session")]
        public string Session { get; set; } = string.Empty;

        public T Data { get; set; } = new T();

        /// <summary>
        /// Timestamp is local time at construction, not UTC.
        /// </summary>
        public Usage()
        {
            Timestamp = DateTime.Now;
        }
    }
}
