/*
 * Defines overlay view models and the event arguments their handlers receive. Open raises Opened
 * with empty arguments. Close takes its arguments from the subclass's close() and passes them to
 * Closed handlers, with the caller as sender. Success, ForceClosed and Data start as false, false
 * and the optional data unless the subclass sets them. CanClose only forwards to canClose and
 * Close never consults it, so callers decide whether to check it first.
 */
using Avalonia.Media;
using AlvoTro.Platform;
using ReactiveUI;
using System.Reactive;

namespace GarviNex.ViewModels
{
    public abstract class ViewModelOverlayData
    {
        protected ViewModelOverlayData() { }
    }

    public class ViewModelOverlayEventArgs<T> where T : ViewModelOverlayData
    {
        public bool Success = false;
        public bool ForceClosed = false;

        public T? Data;

        public ViewModelOverlayEventArgs(T? data = null)
        {
            Data = data;
        }
        public ViewModelOverlayEventArgs(bool forceClosed, T? data = null)
        {
            ForceClosed = forceClosed;
            Data = data;
        }
    }

    public abstract class ViewModelOverlayBase<T> : ViewModelBase where T : ViewModelOverlayData
    {
        /// <summary>
        /// These settings default to true, a "#333" background and 0.6 opacity, and subclasses may
        /// override any of them.
        /// </summary>
        public virtual bool CloseOnEscape { get; set; } = true;

        public virtual IBrush Background { get; set; } = Brush.Parse("#333");
        public virtual double Opacity { get; set; } = 0.6;

        public event ViewModelOverlayEventHandler<T>? Opened;
        public event ViewModelOverlayEventHandler<T>? Closed;

        public ViewModelOverlayBase(IPlatform platform) : base(platform)
        {
        }

        public void Open(object by)
        {
            Opened?.Invoke(by, new ViewModelOverlayEventArgs<T>());
        }

        public bool CanClose()
        {
            return canClose();
        }
        public void Close(object by)
        {
            // close() runs before any handler, so subclass cleanup and the result are ready when
            // Closed fires.
            ViewModelOverlayEventArgs<T> args = close();
            Closed?.Invoke(by, args);
        }
        protected abstract bool canClose();
        protected abstract ViewModelOverlayEventArgs<T> close();
    }
}
