/*
 * Data carried by a keybind search overlay: the search type, the entered text, the list of
 * matching actions and the button involved.
 */
using AlvoTro.Keybinding;
using System.Collections.Generic;
using static GarviNex.ViewModels.KeybindSearchViewModel;

namespace GarviNex.ViewModels
{
    /// <summary>
    /// The text starts empty and the result list starts empty rather than null.
    /// </summary>
    public class KeybindSearchOverlayData : ViewModelOverlayData
    {
        public KeybindSearchType Type;
        public string SearchInput = "";
        public List<KeybindSearchAction> Result = new List<KeybindSearchAction>();
        public KeybindSearchButton Button;
    }
}
