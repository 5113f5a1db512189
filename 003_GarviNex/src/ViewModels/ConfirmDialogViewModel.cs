/*
 * Backs a confirmation dialog whose Confirm and Cancel commands hide it and record the outcome.
 * Show comes in two forms. The callback overloads store actions that Confirm or Cancel run, and
 * the awaitable overload polls the outcome from a pool thread until the user answers. The shared
 * _asyncState field links the commands to that polling loop, and the callbacks are reset to no-ops
 * once an awaited answer arrives.
 */
using AlvoTro.Platform;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace GarviNex.ViewModels
{
    public class ConfirmDialogViewModel : ViewModelBase
    {
        private bool _isVisible;
        private string _message = "";
        private string _hint = "";
        private Action _onConfirm = () => { };
        private Action _onCancel = () => { };

        /// <summary>
        /// Outcome of an awaitable Show; only Active keeps its polling loop waiting.
        /// </summary>
        enum AsyncState
        {
            Inactive,
            Active,
            Confirmed,
            Cancelled
        }
        AsyncState _asyncState = AsyncState.Inactive;

        public ReactiveCommand<Unit, Unit>? ConfirmCommand { get; set; }
        public ReactiveCommand<Unit, Unit>? CancelCommand { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public string Hint
        {
            get => _hint;
            set => this.RaiseAndSetIfChanged(ref _hint, value);
        }

        public ConfirmDialogViewModel(IPlatform platform) : base(platform)
        {
            Message = "Please confirm";
            ConfirmCommand = ReactiveCommand.Create(Confirm);
            CancelCommand = ReactiveCommand.Create(Cancel);
        }

        /// <summary>
        /// Hides before running the callback, so a callback may open another dialog through Show.
        /// </summary>
        private void Confirm()
        {
            IsVisible = false;
            _asyncState = AsyncState.Confirmed;
            _onConfirm();
        }

        private void Cancel()
        {
            IsVisible = false;
            _asyncState = AsyncState.Cancelled;
            _onCancel();
        }

        /// <summary>
        /// Returns true when Confirm runs during the wait, and false on Cancel or any other state
        /// change. The loop sleeps before each check, so an answer is seen within about 50 ms: a
        /// confirm at 120 ms is noticed at the check near 150 ms.
        /// </summary>
        public async Task<bool> Show(string message, string? hint = null)
        {
            Message = message;
            Hint = hint;
            IsVisible = true;
            _asyncState = AsyncState.Active;

            var confirm = await Task.Run(() =>
            {
                do
                {
                    System.Threading.Thread.Sleep(50);
                } while (_asyncState == AsyncState.Active);
                switch (_asyncState)
                {
                    case AsyncState.Confirmed:
                        return true;
                    case AsyncState.Cancelled:
                    default:
                        return false;
                }
            });
            // The stored callbacks and state are reset after the wait, so the next Show starts
            // from no-ops and Inactive.
            _onConfirm = () => { };
            _onCancel = () => { };
            _asyncState = AsyncState.Inactive;
            return confirm;
        }

        public void Show(string message, Action onConfirm, Action? onCancel = null)
        {
            Message = message;
            Hint = null;
            IsVisible = true;
            _onConfirm = onConfirm;
            _onCancel = onCancel ?? (() => { });
            // Callback mode does not poll; setting Inactive here also ends the wait of any pending
            // awaitable Show, which then returns false.
            _asyncState = AsyncState.Inactive;
        }

        public void Show(string message, string hint, Action onConfirm, Action? onCancel = null)
        {
            Message = message;
            Hint = hint;
            IsVisible = true;
            _onConfirm = onConfirm;
            _onCancel = onCancel ?? (() => { });
            _asyncState = AsyncState.Inactive;
        }
    }
}
