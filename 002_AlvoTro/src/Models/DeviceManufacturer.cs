/*
 * Holds a manufacturer's id, name, description and thumbnail; each string defaults to empty.
 */
namespace AlvoTro.Models
{
    public class DeviceManufacturer
    {
        public int DeviceManufacturerId { get; set; }
        public string ManufacturerName { get; set; } = "";
        public string Description { get; set; } = "";
        public string Thumbnail { get; set; } = "";
    }
}
