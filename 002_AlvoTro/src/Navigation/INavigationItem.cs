/*
 * Navigable item contract: title, click action, observable alternative items, and Activated and
 * Leave hooks, plus a navigation event signature.
 */
using System;
using System.Collections.ObjectModel;

namespace AlvoTro.Navigation
{
    public interface INavigationItem
    {
        string NavTitle { get; }
        Action NavClick { get; }
        ObservableCollection<INavigationItem> NavAltItems { get; }
        void Activated();
        void Leave();
    }

    public delegate void NavigationEventHandler(object sender, NavigationEventArgs args);
}
