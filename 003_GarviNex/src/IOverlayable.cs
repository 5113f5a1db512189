/*
 * Contract for an object that reports whether it may close, can be force-closed, and exposes its
 * view model.
 */
using GarviNex.ViewModels;

namespace GarviNex {
    public interface IOverlayable {
        public bool CanClose();

        public void ForceClose();

        public ViewModelBase GetViewModel();
    }
}
