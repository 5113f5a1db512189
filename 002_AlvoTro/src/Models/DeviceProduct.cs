/*
 * Names a product and lists its DeviceProductConfiguration links, through which one product
 * reaches several configurations.
 */
using System.Collections.Generic;

namespace AlvoTro.Models
{
    public class DeviceProduct
    {
        public int DeviceProductId { get; set; }
        public string ProductName { get; set; } = "";

        public List<DeviceProductConfiguration> Configurations { get; set; } = new List<DeviceProductConfiguration>();
        public DeviceManufacturer Manufacturer { get; set; }
    }
}
