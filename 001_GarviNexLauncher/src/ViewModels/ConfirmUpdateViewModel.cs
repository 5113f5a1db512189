/*
 * Holds the version and changelog offered for an update and turns the user's answer into an
 * OnConfirm or OnReject event carrying that version. ConfirmUpdateEventArgs counts as confirmed
 * whenever it holds a version, whichever event raised it.
 */
using System;
using GarviNex.Launcher;
using ReactiveUI;

namespace GarviNex.Launcher.ViewModels;

public class ConfirmUpdateEventArgs
{
    /// <summary>
    /// True exactly when a version was passed in. A null version, such as the default constructor
    /// argument, reads as not confirmed.
    /// </summary>
    public bool IsConfirmed => Version != null;
    public QUAREBEXVersion Version { get; private set; }

    public ConfirmUpdateEventArgs(QUAREBEXVersion version = null)
    {
        this.Version = version;
    }
}

public class ConfirmUpdateViewModel : ViewModelBase
{
    private string _changelog = "";
    /// <summary>
    /// Starts as a placeholder rather than null, so UpdateText can read _version.Version before a
    /// real version is assigned.
    /// </summary>
    private QUAREBEXVersion _version = new QUAREBEXVersion(new Uri("file://unknown"));
    private string _updateText = "";

    public event ConfirmUpdateEventHandler OnConfirm;
    public event ConfirmUpdateEventHandler OnReject;

    public string ChangeLog { get => _changelog; set => this.RaiseAndSetIfChanged(ref _changelog, value); }
    public QUAREBEXVersion Version 
    { 
        get => _version; 
        set
        {
            this.RaiseAndSetIfChanged(ref _version, value); 
        }
    }

    public string UpdateText
    {
        // Each read builds the text from the current version. The stored _updateText field is used
        // only for change notification.
        get { return $"GarviNex {_version.Version} is available. Upgrade?"; }
        set => this.RaiseAndSetIfChanged(ref _updateText, value);
    }
    private Launcher _launcher;

    internal ConfirmUpdateViewModel(Launcher launcher)
    {
        _launcher = launcher;
    }

    public void Confirm()
    {
        this.OnConfirm?.Invoke(this, new ConfirmUpdateEventArgs(this.Version));
    }

    public void Cancel()
    {
        this.OnReject?.Invoke(this, new ConfirmUpdateEventArgs(this.Version));
    }
}
