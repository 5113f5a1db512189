/*
 * Joins one product to one configuration by both ids; each navigation property starts as a new
 * empty object rather than null.
 */
namespace AlvoTro.Models
{
    public class DeviceProductConfiguration
    {
        public int DeviceProductId { get; set; }
        public int DeviceConfigurationId { get; set; }

        public DeviceProduct DeviceProduct { get; set; } = new DeviceProduct();
        public DeviceConfiguration DeviceConfiguration { get; set; } = new DeviceConfiguration();
    }
}
