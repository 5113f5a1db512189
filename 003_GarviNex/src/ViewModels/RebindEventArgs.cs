/*
 * Carries a rebind event's data in one of two forms: the control view model alone, or an action
 * map, an action and a rebind. Members the chosen constructor does not set keep their defaults,
 * with ActionMap and Action empty.
 */
using System;
using AlvoTro.SCXML;

namespace GarviNex.ViewModels
{
    public class RebindEventArgs : EventArgs
    {
        public Rebind Rebind;
        public RebindControlViewModel RebindControlViewModel { get; set; }

        public string ActionMap = "";
        public string Action = "";
        
        public RebindEventArgs(RebindControlViewModel rebindControlViewModel)
        {
            RebindControlViewModel = rebindControlViewModel;
        }

        public RebindEventArgs(string actionMap, string action, Rebind rebind)
        {
            ActionMap = actionMap;
            Action = action;
            Rebind = rebind;
        }
    }
}
