/*
 * Flattens a DeviceConfiguration into the detailed API shape. This adds zip path, thumbnail and
 * manufacturer to the header fields, and turns the product links into a list of product names. The
 * reverse mapping copies only scalar fields back.
 */
using AlvoTro.Models;

namespace AlvoTro.Api.DTO
{
    public class DeviceConfigurationDetailsDTO : DeviceConfigurationHeaderDTO
    {
        public string ZipPath { get; set; } = "";
        public string Thumbnail { get; set; } = "";
        public DeviceManufacturer Manufacturer { get; set; }


        public static DeviceConfigurationDetailsDTO FromDeviceConfiguration(DeviceConfiguration o)
        {
            // Links whose DeviceProduct is null are skipped, so the list can be shorter than
            // o.Products.
            List<string> products = new List<string>();
            foreach (DeviceProductConfiguration product in o.Products)
            {
                if (product.DeviceProduct != null)
                {
                    products.Add(product.DeviceProduct.ProductName);
                }
            }

            // Version is not assigned here, so it keeps its default of 1 from the header class.
            return new DeviceConfigurationDetailsDTO()
            {
                DeviceConfigurationId = o.DeviceConfigurationId,
                ConfigurationName = o.ConfigurationName,
                Description = o.Description,
                Manufacturer = o.Manufacturer,
                ZipPath = o.ZipPath,
                Thumbnail = o.Thumbnail,
                UpdateDate = o.UpdateDate,
                Downloads = o.Downloads,
                Products = products
            };
        }

        /// <summary>
        /// Products and Version are not copied, so the result holds only the scalar fields listed
        /// below.
        /// </summary>
        public static DeviceConfiguration ToDeviceConfiguration(DeviceConfigurationDetailsDTO o)
        {
            return new DeviceConfiguration()
            {
                DeviceConfigurationId = o.DeviceConfigurationId,
                ConfigurationName = o.ConfigurationName,
                Description = o.Description,
                Manufacturer = o.Manufacturer,
                ZipPath = o.ZipPath,
                Thumbnail = o.Thumbnail,
                UpdateDate = o.UpdateDate,
                Downloads = o.Downloads,
            };
        }
    }
}
