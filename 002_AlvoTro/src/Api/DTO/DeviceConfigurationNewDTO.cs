/*
 * Fields a client supplies when creating a device configuration, with no id. It also serves as the
 * root of the header and details DTOs, which inherit its name, description, date, download count
 * and product names.
 */
using AlvoTro.Models;

namespace AlvoTro.Api.DTO;

public class DeviceConfigurationNewDTO : BaseDTO
{
    public string ConfigurationName { get; set; } = "";
    public string Description { get; set; } = "";

    /// <summary>
    /// DateTime.MinValue until a mapping or the caller sets a real date.
    /// </summary>
    public DateTime UpdateDate { get; set; } = DateTime.MinValue;
    public int Downloads { get; set; }
    public List<string> Products { get; set; } = new();

    /// <summary>
    /// No id is carried; product links without a DeviceProduct are left out of Products.
    /// </summary>
    public static DeviceConfigurationNewDTO FromDeviceConfiguration(DeviceConfiguration o)
    {
        List<string> products = new List<string>();
        foreach (DeviceProductConfiguration product in o.Products)
        {
            if (product.DeviceProduct != null)
            {
                products.Add(product.DeviceProduct.ProductName);
            }
        }

        return new()
        {
            ConfigurationName = o.ConfigurationName,
            Description = o.Description,
            UpdateDate = o.UpdateDate,
            Downloads = o.Downloads,
            Products = products
        };
    }

    /// <summary>
    /// Takes the header DTO so that the id can be copied; Products are not mapped into the result.
    /// </summary>
    public static DeviceConfiguration ToDeviceConfiguration(DeviceConfigurationHeaderDTO o)
    {
        return new()
        {
            DeviceConfigurationId = o.DeviceConfigurationId,
            ConfigurationName = o.ConfigurationName,
            Description = o.Description,
            UpdateDate = o.UpdateDate,
            Downloads = o.Downloads
        };
    }
}
