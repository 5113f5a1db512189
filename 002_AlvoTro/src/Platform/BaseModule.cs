/*
 * Base for modules: subclasses implement Initialize and ModuleReady, and only they can set
 * IsReady, which starts false.
 */
using AlvoTro.Config;

namespace AlvoTro.Platform
{
    public abstract class BaseModule
    {
        public bool IsReady { get; protected set; } = false;
        public abstract event ModuleReadyEventHandler ModuleReady;

        public abstract void Initialize();
    }
}
