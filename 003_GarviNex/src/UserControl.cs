/*
 * Base controls that load their own XAML; View<T> also tells its T view model when the view is
 * shown and can find named descendants in the visual tree.
 */
using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using GarviNex.ViewModels;
using Avalonia.VisualTree;
using Avalonia.Styling;
using GarviNex.Platform;


namespace GarviNex
{
    public class UserControl: Avalonia.Controls.UserControl
    {
        protected void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }


    public class View<T> : UserControl where T : ViewModelBase
    {
        /// <summary>
        /// Mounted runs when the view attaches with a T already set, or when a T arrives while the
        /// view is in a visual tree; any other DataContext type never triggers it.
        /// </summary>
        public View()
        {
            AttachedToVisualTree += (sender, args) =>
            {
                // A view model that arrives after the attach (a tab's content) is told below.
                if (DataContext is T)
                    ViewModel.Mounted();
            };
            DataContextChanged += (sender, args) =>
            {
                if (DataContext is T && this.GetVisualRoot() != null)
                    ViewModel.Mounted();
            };
        }

        /// <summary>
        /// Without a T DataContext, each read builds a fresh T through a constructor taking
        /// platform and stores nothing, so calls on it never reach a bound model.
        /// </summary>
        public T ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    return (T)Activator.CreateInstance(typeof(T), new object[] { platform });
                }

                if (DataContext is not T)
                {
                    return (T)Activator.CreateInstance(typeof(T), new object[] { platform });
                }
                return (T)DataContext;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search starting below this view; only an exact Tnode type
        /// matches, so subclasses are skipped, and the first match wins.
        /// </summary>
        public Tnode? FindControlByName<Tnode>(string name, Visual node = null) where Tnode : Visual
        {

            if (node != null && node.Name == name && node.GetType() == typeof(Tnode))
            {
                return node as Tnode;
            }
            foreach (var child in (node ?? this).GetVisualChildren())
            {
                // Go deeper
                var result = FindControlByName<Tnode>(name, child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public AvaloniaPlatform platform { get; private set; } = AvaloniaPlatform.Instance;
        protected void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
