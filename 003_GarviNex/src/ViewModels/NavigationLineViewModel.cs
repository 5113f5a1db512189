/*
 * Turns the navigator's stack into the list of entries the navigation line binds to, and rebuilds
 * it on every navigation change. Every entry but the last gets a click command. Each entry also
 * carries those of its view's alternative items that have a click action.
 */
using AlvoTro.Platform;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GarviNex.ViewModels
{
    public class NavigationLineViewModel : ViewModelBase
    {
        public ObservableCollection<NavigationLineItem> NavItems { get; private set; } = new ObservableCollection<NavigationLineItem>();

        public NavigationLineViewModel(IPlatform platform) : base(platform)
        {
            // The list stays empty until the navigator first reports a change.
            _platform.Navigator.NavigationChanged += navigationChanged;
        }

        private void navigationChanged(object sender, AlvoTro.Navigation.NavigationEventArgs args)
        {
            NavItems.Clear();
            // The list is shown in reverse enumeration order: for example, a stack enumerated as
            // [Settings, Workspace] shows Workspace first and Settings last.
            var items = args.Stack.ToList();
            items.Reverse();

            for(int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                NavigationLineItem navigationLineItem;

                // Every item but the last is clickable. The last item, the end of the line, gets
                // no command.
                if (i < items.Count - 1)
                {
                    // Number is the entry's position in NavItems, so entries are numbered 0, 1, 2
                    // and so on.
                    navigationLineItem = new NavigationLineItem(NavItems.Count, item.NavTitle, item.NavClick);
                }
                else
                {
                    navigationLineItem = new NavigationLineItem(NavItems.Count, item.NavTitle);
                }

                NavItems.Add(navigationLineItem);

                foreach (var navItem in item.NavAltItems)
                {
                    // Alternatives without a click action are skipped, and each alternative added
                    // gets number 0.
                    if (navItem.NavClick != null)
                    {
                        var altNavVm = new NavigationLineItem(0, navItem.NavTitle, navItem.NavClick);
                        navigationLineItem.AltNavItems.Add(altNavVm);
                    }
                }
            }
        }

        public class NavigationLineItem: ReactiveObject
        {
            /// <summary>
            /// True only when Name is null, and only the number-only constructor leaves it null.
            /// </summary>
            public bool IsLink { get => Name == null; }
            public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> BtnCommand { get; set; }
            
            public string? Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
            public int Number { get; }
            public bool ShowArrow { get => true;  }
            public List<string> Styles { get; set; } = new List<string>();
            public ObservableCollection<NavigationLineItem> AltNavItems { get; set; } = new ObservableCollection<NavigationLineItem>();

            private string? _name;

            public NavigationLineItem(int number, string name, Action? clickAction = null)
            {
                Number = number;
                Name = name;
                Styles.Add("navButton");

                // Without a click action, BtnCommand stays null and only the navButton style
                // applies.
                if (clickAction != null)
                {
                    Styles.Add("navClickable");
                    BtnCommand = ReactiveCommand.Create(clickAction);
                }
            }

            public NavigationLineItem(int number)
            {
                Number = number;
            }
        }
    }
}
