/*
 * Header form of a device configuration, used for API listings. It adds the id, thumbnail and
 * version to the fields inherited from the new-configuration DTO. FromDeviceConfiguration reduces
 * product links to names. ToDeviceConfiguration rebuilds one product link per name, each with a
 * fresh DeviceProduct that carries only that name. Ids and other product data therefore do not
 * survive a round trip.
 */
using System.Text.Json.Serialization;
using AlvoTro.Models;

namespace AlvoTro.Api.DTO;

public class DeviceConfigurationHeaderDTO : DeviceConfigurationNewDTO
{
    /// <summary>
    /// Serialized as "id" in JSON rather than under the property name.
    /// </summary>
    [JsonPropertyName("id")]
    public int DeviceConfigurationId { get; set; }
    public string Thumbnail { get; set; } = "";
    public int Version { get; set; } = 1;

    public static DeviceConfigurationHeaderDTO FromDeviceConfiguration(DeviceConfiguration o)
    {
        // Only links with a DeviceProduct contribute a name; the others are dropped.
        List<string> products = new List<string>();
        foreach (DeviceProductConfiguration product in o.Products)
        {
            if (product.DeviceProduct != null)
            {
                products.Add(product.DeviceProduct.ProductName);
            }
        }

        DeviceConfigurationHeaderDTO dto = new()
        {
            DeviceConfigurationId = o.DeviceConfigurationId,
            ConfigurationName = o.ConfigurationName,
            Description = o.Description,
            Version = o.Version,
            UpdateDate = o.UpdateDate,
            Downloads = o.Downloads,
            Products = products,
            Thumbnail = o.Thumbnail
        };

        return dto;
    }

    public static DeviceConfiguration ToDeviceConfiguration(DeviceConfigurationHeaderDTO o)
    {
        DeviceConfiguration device = new()
        {
            DeviceConfigurationId = o.DeviceConfigurationId,
            ConfigurationName = o.ConfigurationName,
            Description = o.Description,
            Version = o.Version,
            UpdateDate = o.UpdateDate,
            Downloads = o.Downloads,
            Thumbnail = o.Thumbnail
        };

        // Each name becomes a new link wrapping a new DeviceProduct with only ProductName set,
        // e.g. ["A","B"] gives two links.
        foreach (string product in o.Products)
        {
            device.Products.Add(new()
            {
                DeviceProduct = new()
                {
                    ProductName = product
                }
            });
        }

        return device;
    }
}
