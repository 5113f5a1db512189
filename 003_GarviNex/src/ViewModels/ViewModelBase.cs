/*
 * Base for view models: it keeps the platform it is given, exposes that platform's Config through
 * _config, and offers an empty Mounted hook for subclasses to override.
 */
using AlvoTro.Platform;
using ReactiveUI;
using System.Reactive;
using System.Security.Cryptography;

namespace GarviNex.ViewModels;

public abstract class ViewModelBase : ReactiveObject
{
    protected IPlatform _platform;
    protected AlvoTro.Config.Config _config => _platform.Config;

    public IPlatform Platform => _platform;
    public ViewModelBase(IPlatform platform)
    {
        _platform = platform;
    }

    public virtual void Mounted()
    {

    }
}
