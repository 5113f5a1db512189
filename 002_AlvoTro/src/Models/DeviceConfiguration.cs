/*
 * Describes a downloadable configuration with its manufacturer and a list of
 * DeviceProductConfiguration links to products. UpdateDate starts at DateTime.MinValue and
 * Products at an empty list, while Thumbnail may stay null.
 */
using System;
using System.Collections.Generic;

namespace AlvoTro.Models
{
    public class DeviceConfiguration
    {
        public int DeviceConfigurationId { get; set; }
        public string ConfigurationName { get; set; } = "";
        public int Version { get; set; }
        public string Description { get; set; } = "";
        public string ZipPath { get; set; } = "";
        public DateTime UpdateDate { get; set; } = DateTime.MinValue;

        public List<DeviceProductConfiguration> Products { get; set; } = new List<DeviceProductConfiguration>();
        public DeviceManufacturer Manufacturer { get; set; }
        public string? Thumbnail { get; set; }
        public bool Hidden {  get; set; }
        public int Downloads { get; set; }
    }
}
