using AlvoTro.Platform;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;

namespace GarviNex.ViewModels
{
    /// <summary>
    /// A view model used to manage <c>Overlay</c>s.
    /// </summary>
    public class OverlayViewModel : ViewModelBase
    {
        /// <summary>
        /// The top of the stack is the last item. It is null when the stack is empty, which makes
        /// IsVisible false.
        /// </summary>
        public ViewModelOverlayBase<ViewModelOverlayData> InnerViewModel => Overlays.Count > 0 ? Overlays.Last() : null;

        public bool IsVisible => InnerViewModel != null;

        /// <summary>
        /// Gets the container used when creating a stack of already opened overlays. The last Overlay in the list will be the visible Overlay. New overlays can be added to the list.
        /// </summary>
        /// <value>The overlays.</value>
        public ObservableCollection<ViewModelOverlayBase<ViewModelOverlayData>> Overlays { get; set; } = new ObservableCollection<ViewModelOverlayBase<ViewModelOverlayData>>();

        
        public OverlayViewModel(IPlatform platform) : base(platform) { }

        #region Public Methods

        /// <summary>
        /// Attempts to close the opened <see cref="InnerViewModel"/> overlay. An overlay may prevent this behaviour depending on the return value of <see cref="ViewModelOverlayBase{TEventArgs}.CanClose"/>.
        /// </summary>
        /// <param name="force">if set to <see langword="true"/> will forcefully close the inner overlay regardless of the value of <see cref="ViewModelOverlayBase{TEventArgs}.CanClose"/>.</param>
        public void Exit(bool force = false)
        {
            if (Overlays.Count == 0) { return; }

            // force overrides a false result from CanClose. If InnerViewModel is null, the ?? true
            // makes closing proceed.
            if ((InnerViewModel?.CanClose() ?? true) || force)
            {
                // Close is expected to raise Closed, and onInnerClose then pops the overlay from
                // the stack. Exit itself never removes anything from Overlays.
                InnerViewModel?.Close(this);
                this.RaisePropertyChanged(nameof(InnerViewModel));
                this.RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Closes the overlay when pressing the ESC key if the overlay allows <see cref="ViewModelOverlayBase{TEventArgs}.CloseOnEscape"/>.
        /// </summary>
        public void CloseOnEscape()
        {
            // Only the topmost overlay is checked. An overlay further down is never closed by
            // Escape while another is on top.
            if (InnerViewModel != null && InnerViewModel.CloseOnEscape)
            {
                Exit();
            }
        }

        /// <summary>
        /// Opens an overlay, adding it to <see cref="Overlays"/>.
        /// </summary>
        /// <param name="viewModel">The view model being displayed in the overlay.</param>
        public void Show(ViewModelOverlayBase<ViewModelOverlayData> viewModel)
        {
            // The handler is subscribed before Open is called, so a Closed event raised during
            // Open is still handled.
            viewModel.Closed += onInnerClose;
            Overlays.Add(viewModel);
            viewModel.Open(this);
            
            this.RaisePropertyChanged(nameof(InnerViewModel));
            this.RaisePropertyChanged(nameof(IsVisible));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the closing of the innermost overlay.
        /// </summary>
        /// <param name="sender">The object that is closing the overlay.</param>
        /// <param name="args">The closing event's arguments.</param>
        private void onInnerClose(object sender, ViewModelOverlayEventArgs<ViewModelOverlayData> args)
        {

            // A sender that is not an overlay falls back to popping the top overlay. If Overlays
            // is empty at that point, Last() throws.
            if (sender is ViewModelOverlayBase<ViewModelOverlayData> vm)
            {
                // Unsubscribing releases this instance's handler, so the same view model can be
                // shown again later without the handler being attached twice.
                vm.Closed -= onInnerClose;
                Overlays.Remove(vm);
            }
            else
            {
                Overlays.Last().Closed -= onInnerClose;
                Overlays.Remove(Overlays.Last());
            }
            this.RaisePropertyChanged(nameof(InnerViewModel));
            this.RaisePropertyChanged(nameof(IsVisible));
        }
        #endregion
    }
}
