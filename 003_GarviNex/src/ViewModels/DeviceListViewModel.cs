/*
 * Lists device configurations from the online repository for the user to pick. Mounted triggers
 * Refresh, which fetches the list on a pool thread and builds one row per configuration. Each row
 * gets its product names joined and a command that downloads the configuration and loads its XML
 * files into MainDevice. Names in the filter are skipped, and the rows are swapped into Devices on
 * the UI thread. FilterDevices only changes which names the next Refresh skips.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using AlvoTro.Device;
using AlvoTro.Models;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace GarviNex.ViewModels
{
    public class DeviceListViewModel : ViewModelBase
    {
        /// <summary>
        /// Refresh replaces the bound collection's rows on the UI thread.
        /// </summary>
        public ObservableCollection<DeviceListItem> Devices { get => _devices; set => this.RaiseAndSetIfChanged(ref _devices, value); }

        // NOTE: Devices to not fetch/show from the online repository
        List<string> _filterOnlineDevices = [];

        ObservableCollection<DeviceListItem> _devices = [];
        public DeviceListViewModel(IPlatform platform) : base(platform)
        {

        }

        public override void Mounted()
        {
            Refresh();
        }

        private async Task<List<DeviceConfiguration>> LoadLocalDevices()
        {
            return await _platform.RepositoryService.GetLocalDeviceConfigurationListAsync();
        }

        private async Task<List<DeviceConfiguration>> LoadOnlineDevices()
        {
            return await _platform.RepositoryService.GetOnlineDeviceConfigurationListAsync();
        }

        /// <summary>
        /// Fetches the configuration's details and stops if none come back or they name no zip.
        /// Otherwise it downloads and extracts the configuration, then loads each file whose path
        /// ends in ".xml" (case-sensitive) as a device, using the file path as its Uri.
        /// </summary>
        private async Task DownloadDeviceConfiguration(DeviceListItem item)
        {
            DeviceConfiguration? devCfg = await _platform.RepositoryService.GetDeviceConfigurationDetails(item.DeviceConfiguration.DeviceConfigurationId);
            if (devCfg == null || string.IsNullOrEmpty(devCfg.ZipPath)) { return; }

            string? extractFolder = await _platform.RepositoryService.DownloadDeviceConfiguration(devCfg);
            if (extractFolder != null)
            {
                string[] files = _platform.DirectoryGetFiles(extractFolder);
                foreach (string file in files)
                {
                    if (file.EndsWith(".xml"))
                    {
                        using (Stream str = _platform.FileOpenRead(file))
                        {
                            MainDevice.LoadDeviceFromStream(str, new Uri(file));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fetches the details and discards the result.
        /// </summary>
        private async Task GetDeviceConfigurationDetails(DeviceListItem item)
        {
            // Get all details
            await _platform.RepositoryService.GetDeviceConfigurationDetails(item.DeviceConfiguration.DeviceConfigurationId);
        }

        /// <summary>
        /// Fire-and-forget: the rows are fetched on a pool thread and exceptions are not observed by
        /// the caller; the list is cleared and refilled in one UI-thread job, so overlapping
        /// refreshes do not mix their rows.
        /// </summary>
        public void Refresh()
        {
            Task.Run(async () =>
            {
                List<DeviceListItem> items = [];

                // The online list is awaited inside the pool task, so the repository call does not
                // run on the caller's thread.
                List<DeviceConfiguration> devices = await LoadOnlineDevices();
                foreach (DeviceConfiguration device in devices)
                {
                    // Product names are comma-joined for display: products "A" and "B" become "A,
                    // B".
                    List<string> products = [];
                    foreach (DeviceProductConfiguration prod in device.Products)
                    {
                        products.Add(prod.DeviceProduct.ProductName);
                    }

                    DeviceListItem dli = new DeviceListItem()
                    {
                        ConfigurationName = device.ConfigurationName,
                        Products = string.Join(", ", products),
                        Thumbnail = device.Thumbnail,
                        DeviceConfiguration = device,
                        LoadDeviceCommand = ReactiveUI.ReactiveCommand.CreateFromTask<DeviceListItem>(async (deviceItem) =>
                        {
                            await DownloadDeviceConfiguration(deviceItem);
                        })
                    };
                    // The filter matches the configuration name exactly, case-sensitive.
                    if (!_filterOnlineDevices.Contains(dli.ConfigurationName)) { items.Add(dli); }
                }
                Dispatcher.UIThread.Invoke(() => { _devices.Clear(); items.ForEach(_devices.Add); });
            });
        }
        /// <summary>
        /// Replaces the whole filter list; it takes effect on the next Refresh, not on rows already
        /// shown.
        /// </summary>
        public void FilterDevices(List<string> filter)
        {
            _filterOnlineDevices = filter;
        }

        public class DeviceListItem
        {
            public int DeviceID { get; set; } = 0;

            public bool IsLocal { get; set; } = false;

            public string ConfigurationName { get; set; } = "";
            public string Products { get; set; } = "";
            public string AlternativeProducts { get; set; } = "";
            public string Thumbnail { get; set; } = "";

            /// <summary>
            /// Decodes the base64 thumbnail into a new bitmap on every read; an empty thumbnail
            /// gives the no-device placeholder from assets.
            /// </summary>
            public Bitmap? DeviceImage
            {
                get
                {
                    if (string.IsNullOrEmpty(this.Thumbnail))
                    {
                        return UIHelper.GetBitmapFromAssets("no-device.png");
                    }
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(this.Thumbnail)))
                    {
                        return new Bitmap(ms);
                    }
                }
            }

            public Bitmap? LoadIcon
            {
                get
                {
                    return UIHelper.GetBitmap("Assets/double-right-icon.png");
                }
            }

            /// <summary>
            /// Default command that loads a device from the item's Uri; Refresh replaces it on
            /// online rows.
            /// </summary>
            public ReactiveUI.ReactiveCommand<DeviceListItem, System.Reactive.Unit> LoadDeviceCommand { get; set; } = ReactiveUI.ReactiveCommand.Create<DeviceListItem>((device) =>
            {
                MainDevice.LoadDeviceFromStream(UIHelper.GetStream(device.Uri), device.Uri);
            });
            public System.Uri? Uri { get; set; }

            public DeviceConfiguration DeviceConfiguration { get; set; } = null!;
        }
    }
}
