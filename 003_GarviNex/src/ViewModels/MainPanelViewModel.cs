/*
 * Offers navigation commands for the main panel, each asking MainViewModel to switch to a named
 * view with this view model as the requester.
 */
using AlvoTro.Platform;
using ReactiveUI;

namespace GarviNex.ViewModels
{
	public class MainPanelViewModel : ViewModelBase
	{
		/// <summary>
		/// Each getter builds a new command on every read rather than caching one.
		/// </summary>
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GotoProfileBindingWorkspaceCommand
		{
			get
			{
				return ReactiveCommand.Create(() =>
				{
					MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(BindingWorkspaceViewModel)));
				});
			}
		}

		/// <summary>
		/// This command and GotoDevicePanelCommand request the same view.
		/// </summary>
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GotoDeviceListCommand
		{
			get
			{
				return ReactiveCommand.Create(() =>
				{
					MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(DevicePanelViewModel)));
				});
			}
		}

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GotoDevicePanelCommand
		{
			get
			{
				return ReactiveCommand.Create(() =>
				{
					MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(DevicePanelViewModel)));
				});
			}
		}

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GotoRepositoryCommand
		{
			get
			{
				return ReactiveCommand.Create(() =>
				{
					// The repository and settings targets are literal view names, not names taken
					// from view model types.
					MainViewModel.RequestView(this, new RequestViewChangeArgs("MainRepositoryView"));
				});
			}
		}

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GotoSettingsCommand
		{
			get
			{
				return ReactiveCommand.Create(() =>
				{
					MainViewModel.RequestView(this, new RequestViewChangeArgs("MainSettingsView"));
				});
			}
		}

		public MainPanelViewModel(IPlatform platform) : base(platform)
		{
		}
	}
}
