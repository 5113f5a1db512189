using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;

namespace GarviNex.Views;

/// <summary>
/// The nested list view gets this model's DeviceList as its data context.
/// </summary>
public class DevicePanelView : View<DevicePanelViewModel>
{
	public DevicePanelView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Passing false skips loading the markup, leaving no heading and no nested device list.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.4.0")]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			AvaloniaXamlLoader.Load(this);
		}
	}
}
