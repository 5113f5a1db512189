/*
 * Keeps a stack of navigation items and reports changes to it. Navigator subscribes to its stack's
 * OnChanged, and for each change that carries an item it raises NavigationChanged with that item
 * and the live stack, then calls the item's Activated. Push, Peek and Clear turn an exception from
 * the stack into false or null, and Pop never removes the bottom item. SimpleNavigationItem
 * supplies a title, an optional click action and activate and leave callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlvoTro.Utility;

namespace AlvoTro.Navigation
{
    public class NavigationEventArgs
    {
        public INavigationItem Item;
        /// <summary>
        /// Starts as a separate empty stack; Navigator sets it to its own stack through an object
        /// initializer.
        /// </summary>
        public ObservableStack<INavigationItem> Stack = new ObservableStack<INavigationItem>();
        
        public NavigationEventArgs(INavigationItem item)
        {
            Item = item;
        }
    }

    public class Navigator
    {
        private ObservableStack<INavigationItem> _stack = new ObservableStack<INavigationItem>();
        public event NavigationEventHandler? NavigationChanged;

        public Navigator()
        {
            _stack.OnChanged += (object? o, StackChangedEventArgs<INavigationItem> args) =>
            {
                if (o is ObservableStack<INavigationItem> stack && args != null && args.Item != null)
                {
                    NavigationChanged?.Invoke(o, new NavigationEventArgs(args.Item)
                    {
                        Stack = stack
                    });
                    // Listeners of NavigationChanged run before the item's Activated callback.
                    args.Item.Activated();
                }
            };
        }

        public bool Contains(INavigationItem item)
        {
            return _stack.Contains(item);
        }

        public int ItemCount { get { return _stack.Count; } }

        public INavigationItem? Peek()
        {
            try
            {
                return _stack.Peek();
            }
            catch { }
            return null;
        }

        public bool Push(INavigationItem item)
        {
            try
            {
                _stack.Push(item);
                return true;
            }
            catch { }
            return false;
        }

        public INavigationItem? Pop()
        {
            
            // The last remaining item is kept: with one or zero items Pop returns null and calls
            // no Leave, so the root entry can't be popped.
            if (_stack.Count > 1)
            {
                INavigationItem item = _stack.Pop();
                item.Leave();
                return item;
            }
            return null;
        }

        public bool Clear()
        {
            try
            {
                _stack.Clear();
                return true;
            }
            catch { }
            return false;
        }
    }

    public class SimpleNavigationItem : INavigationItem
    {
        private string _navTitle = "";
        /// <summary>
        /// Stays null unless a constructor taking a click action supplied one, so NavClick can
        /// return null.
        /// </summary>
        private Action _navClick = null;
        private Action _activated = () => { };
        private Action _leaved = () => { };

        public string NavTitle { get { return _navTitle; } }
        public Action NavClick { get { return _navClick; } }

        /// <summary>
        /// Builds a new empty collection on each get, so items added to it are not kept.
        /// </summary>
        public ObservableCollection<INavigationItem> NavAltItems { get { return new ObservableCollection<INavigationItem>(); } }

        public SimpleNavigationItem(string title)
        {
            _navTitle = title;
        }

        public SimpleNavigationItem(string title, Action navClick)
        {
            _navTitle = title;
            _navClick = navClick;
        }

        public SimpleNavigationItem(string title, Action navClick, Action activated, Action leave)
        {
            _navTitle = title;
            _navClick = navClick;
            _activated = activated;
            _leaved = leave;
        }

        /// <summary>
        /// Checks for null because the four-argument constructor may store a null callback in place
        /// of the no-op default.
        /// </summary>
        public void Activated()
        {
            if (_activated != null)
            {
                _activated();
            }
        }

        public void Leave()
        {
            if (_leaved != null)
            {
                _leaved();
            }
        }
    }
}
