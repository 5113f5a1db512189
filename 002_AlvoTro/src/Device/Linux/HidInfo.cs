/*
 * Holds one input device's name, bus, vendor, product, handler list and device file, with None as
 * a shared all-empty instance.
 */
namespace AlvoTro.Device.Linux {
    public class HidInfo {
        public string Name { get; set; } = "";
        public string Bus { get; set; } = "";
        public string Vendor { get; set; } = "";
        public string Product { get; set; } = "";
        public string Handlers { get; set; } = "";
        public string FileName { get; set; } = "";

        public static readonly HidInfo None = new HidInfo();
    }
}
