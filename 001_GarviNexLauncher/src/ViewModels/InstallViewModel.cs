/*
 * Shows installation progress that the launcher pushes through OnInstallationUpdate and formats it
 * as a percentage label. Once installation completes or is cancelled, it swaps the cancel button
 * for a launch button. In the completion case it also runs the launch command at once, which
 * starts the program and, under a desktop lifetime, ends the process. Cancel asks the launcher to
 * stop and leaves launching to the user.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;

namespace GarviNex.Launcher.ViewModels;

public class InstallViewModel : ViewModelBase
{
    private Launcher _launcher;
    private int _progress;
    private string _progressFormat = "{1}";
    private bool _launchButtonVisible = false;
    private ReactiveCommand<Unit, Unit> _launchCommand;
    public int Progress { get => _progress; set => this.RaiseAndSetIfChanged(ref _progress, value); }
    public string ProgressFormat { get => _progressFormat; set => this.RaiseAndSetIfChanged(ref _progressFormat, value); }
    public bool LaunchButtonVisible 
    { 
        get => _launchButtonVisible; 
        set 
        { 
            this.RaiseAndSetIfChanged(ref _launchButtonVisible, value);
            // CancelButtonVisible is computed from this property, so its change notification has
            // to be raised here by hand.
            this.RaisePropertyChanged(nameof(CancelButtonVisible));
        } 
    }
    public bool CancelButtonVisible => !LaunchButtonVisible;
    public ReactiveCommand<Unit, Unit> LaunchCommand { get => _launchCommand; set => this.RaiseAndSetIfChanged(ref _launchCommand, value); }
    public ReactiveCommand<Unit, Unit> CancelUpdateCommand { get; set; }

    internal InstallViewModel(Launcher launcher)
    {
        _launcher = launcher;
        // The subscription is made for the view model's lifetime, so progress is received even
        // before this screen is shown.
        _launcher.OnInstallationUpdate += this.installationProgressHandler;
        this.CancelUpdateCommand = ReactiveCommand.CreateFromTask(this.Cancel);
    }

    private void installationProgressHandler(object sender, InstallationUpdateEventArgs args)
    {
        // Completion and cancellation reported by the launcher both enable launching and execute
        // the command right away.
        if(args.IsComplete || args.IsCancelled)
        {
            this.LaunchButtonVisible = true;
            this.LaunchCommand = ReactiveCommand.Create(this.Launch);
            this.LaunchCommand.Execute().Subscribe();
        }

        Progress = args.Progress;

        if(!String.IsNullOrEmpty(args.Description))
        {
            // For example, Progress 40 with description "Downloading" gives "40% Downloading", and
            // an empty description gives "40%".
            this.ProgressFormat = $"{this.Progress}% {args.Description}";
        }
        else
        {
            this.ProgressFormat = $"{this.Progress}%";
        }
    }

    public void Launch()
    {
        _launcher.Launch();
        // Shutdown happens only under a classic desktop lifetime. Otherwise the method returns
        // after starting the program.
        if(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            _launcher.Logger.WriteLine("Shutting down");
            desktop.Shutdown(0);
            // Environment.Exit ends the process even if foreground threads are still running after
            // Shutdown.
            System.Environment.Exit(0);
        }
    }

    public async Task Cancel()
    {
        await _launcher.CancelUpdate();
        Progress = 0;
        ProgressFormat = "Update cancelled";
        this.LaunchButtonVisible = true;
        // Unlike the completion path, the command is created but not run, so the user chooses when
        // to launch.
        this.LaunchCommand = ReactiveCommand.Create(this.Launch);
    }
}
