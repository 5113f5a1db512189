/*
 * Holds a version string and a name-keyed dictionary of bindable groups. GetBindableGroups copies
 * the dictionary's values into a new list on each call, so changing that list leaves the manager
 * untouched.
 */
using AlvoTro.Config;
using AlvoTro.SCXML;
using System.Collections.Generic;
using System.Linq;

namespace AlvoTro.Keybinding
{
    public class BindableControlManager
    {
        private string _scVersion = "";
        private Dictionary<string, BindableGroup> _bindableGroups = new Dictionary<string, BindableGroup>();

        public string SCVersion
        {
            get { return _scVersion; }
        }

        public List<BindableGroup> GetBindableGroups()
        {
            return _bindableGroups.Values.ToList();
        }
    }
}
