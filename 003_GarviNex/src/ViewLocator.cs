/*
 * Maps a view model to its view by type name: each "ViewModel" in the full name becomes "View", so
 * GarviNex.ViewModels.MainViewModel yields GarviNex.Views.MainView.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GarviNex.ViewModels;
using System;

namespace GarviNex
{
    public class ViewLocator : IDataTemplate
    {

        public Control Build(object? data)
        {
            if (data is null)
                return null;

            var name = data.GetType().FullName!.Replace("ViewModel", "View");
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type)!;
            }
            else
            {
                // A name that resolves to no type is shown as text instead.
                return new TextBlock { Text = name };
            }

        }

        public bool Match(object? data)
        {
            return data is ViewModelBase;
        }
    }
}
