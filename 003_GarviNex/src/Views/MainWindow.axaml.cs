/*
 * Builds the main window: it logs startup, registers a keybinding module with the shared platform
 * and maximizes itself. Once loaded, it hands itself to the platform, then runs platform
 * initialization off the UI thread. Closing stops device detection.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GarviNex.Platform;
using AlvoTro.Keybinding;
using AlvoTro.Platform;

namespace GarviNex.Views;

public partial class MainWindow : Window
{
	static AvaloniaPlatform platform => AvaloniaPlatform.Instance;

	public MainWindow()
	{
		InitializeComponent();
		platform.Debug("UI Initialized", LogType.UI, LogLevel.Info);

		var keybindingModule = new KeybindingModule(platform);
		platform.RegisterModule(keybindingModule);

		Loaded += async (sender, args) =>
		{
			platform.Debug("UI loaded", LogType.Info, LogLevel.Info);
			platform.SetMainWindow(this);
			await Task.Run(() =>
			{
				platform.Initialize();
			});
		};

		Closing += (object? sender, WindowClosingEventArgs args) =>
		{
			AlvoTro.Device.DeviceDetector.Stop();
		};

		WindowState = WindowState.Maximized;
	}

	public static MainWindow? GetMainWindow()
	{
		var lifetime = Application.Current?.ApplicationLifetime
			as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
		// Yields null when the app lacks a classic desktop lifetime or its main window is another
		// type.
		return lifetime?.MainWindow as MainWindow;
	}
}
