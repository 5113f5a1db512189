/*
 * Finds a view for a view model by naming convention and creates it through reflection. When no
 * matching type exists, it shows the looked-up name as text.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GarviNex.Launcher.ViewModels;

namespace GarviNex.Launcher;

/// <summary>
/// Same convention as the app's ViewLocator: "…ViewModels.XViewModel" is shown by "…Views.XView".
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
            return null;

        // Every occurrence is replaced. For example,
        // "GarviNex.Launcher.ViewModels.StartInstallViewModel" becomes
        // "GarviNex.Launcher.Views.StartInstallView".
        var name = data.GetType().FullName!.Replace("ViewModel", "View");
        // Type.GetType without an assembly name searches only the calling assembly and the core
        // library.
        var type = Type.GetType(name);
        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        // The text shows which type name was missing.
        return new TextBlock { Text = name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
