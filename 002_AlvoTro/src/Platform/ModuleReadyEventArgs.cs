/*
 * Carries module event data: ModuleLoadedEventArgs gives only a name, while ModuleReadyEventArgs
 * adds a success flag and the module instance itself, so a handler can use the module directly.
 */
using System;

namespace AlvoTro.Platform
{
    public class ModuleLoadedEventArgs : EventArgs
    {
        public string Name = "";

        public ModuleLoadedEventArgs(string name)
        {
            Name = name;
        }
    }

    public class ModuleReadyEventArgs : EventArgs
    {
        public bool Success;
        public BaseModule Module;
        public string Name = "";
        
        public ModuleReadyEventArgs(bool success, string name, BaseModule module)
        {
            Success = success;
            Name = name;
            Module = module;
        }
    }
}
