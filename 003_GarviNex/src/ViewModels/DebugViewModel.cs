/*
 * Shows a debug log of raw device input. While listening, button, axis and POV events and unknown
 * inputs are each turned into one text line in logline. A background thread, started only by the
 * parameterless constructor, polls that field and appends each new line to TextLog on the UI
 * thread. The thread stops when the main window closes, and logline is the only handoff between
 * the input handlers and the thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using GarviNex.Views;
using AlvoTro;
using AlvoTro.Device;
using AlvoTro.Errors;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading;

namespace GarviNex.ViewModels
{
    public class DebugViewModel : ViewModelBase
    {
        public ReactiveCommand<Unit, Unit>? ListenCommand { get; set; }
        public string TextLog { get => textlog; set => this.RaiseAndSetIfChanged(ref textlog, value); }
        public bool IsListening { get => isListening; set => this.RaiseAndSetIfChanged(ref isListening, value); }

        /// <summary>
        /// With a 0.25 threshold the bounds are 32767 × 1.25 = 40958.75 and 32767 × 0.75 =
        /// 24575.25; UInt16.MaxValue / 2 is integer division, so the midpoint is 32767.
        /// </summary>
        const float axisThreshold = 0.25f;
        const float axisHighBound = (UInt16.MaxValue / 2) * (1 + axisThreshold);
        const float axisLowBound = (UInt16.MaxValue / 2) * (1 - axisThreshold);

        /// <summary>
        /// Cancelled by the main window's Closing handler to end the runner thread.
        /// </summary>
        CancellationTokenSource source = new CancellationTokenSource();
        bool isListening = false;
        string logline = "";
        string prevlogline = "";
        System.Threading.Thread? thread;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        string textlog = "";
        /// <summary>
        /// Wires only the command and starts no runner thread, so new log lines are never copied
        /// into TextLog.
        /// </summary>
        public DebugViewModel(IPlatform platform) : base(platform)
        {
            ListenCommand = ReactiveCommand.Create(listen);
        }
        public DebugViewModel() : base(MainViewModel.Instance.Platform)
        {
            ListenCommand = ReactiveCommand.Create(listen);

            CancellationToken cancellationToken = source.Token;
            thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(runner))
            {
                Name = "Debug box input listener"
            };

            thread.Start(cancellationToken);

            MainWindow? mw = MainWindow.GetMainWindow();
            if (mw != null)
            {
                mw.Closing += (object? s, WindowClosingEventArgs a) =>
                {
                    source.Cancel();
                };
            }
        }

        /// <summary>
        /// Every 60 ms, compares logline with the last line shown and appends it only when it
        /// differs. A repeated identical line is therefore dropped, and a line replaced within one
        /// interval is never shown. The token arrives boxed as object, hence the type check before
        /// unboxing.
        /// </summary>
        private void runner(object? obj)
        {
            if (obj == null || obj.GetType() != typeof(CancellationToken)) { throw new Exception("Unable to manage devices without a cancellation token"); }
            CancellationToken cancellationToken = (CancellationToken)obj;

            while (!cancellationToken.IsCancellationRequested)
            {
                if (!prevlogline.Equals(logline))
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        TextLog += string.Format("{0}\n", logline);
                    });
                    prevlogline = logline;
                }
                System.Threading.Thread.Sleep(60);
            }
        }
        /// <summary>
        /// Does not flip the flag itself: it subscribes when isListening is true and unsubscribes
        /// otherwise, matching whatever value the flag holds when the command runs.
        /// </summary>
        private void listen()
        {
            if (isListening)
            {
                DeviceDetector.AddInputHandler(new DeviceInputEvent(inputReceived));
                DeviceInputListener.UnknownInputReceived += unknownInputReceived;
            }
            else
            {
                DeviceDetector.RemoveInputHandler(inputReceived);
                DeviceInputListener.UnknownInputReceived -= unknownInputReceived;
            }
        }
        private void unknownInputReceived(object? sender, UnknownDeviceInputEventArgs args)
        {
            IDevice device;
            if (sender is IDevice)
            {
                device = (IDevice)sender;
            }
            else { return; }
            logline = "[" + device.Name + "] detected unknown input: " + args.Description;
        }
        /// <summary>
        /// Events other than button, axis or POV are ignored; a missing source gives type "Unknown"
        /// and instance 0, so a sourceless button event logs as "Unknown 0: &lt;button&gt;".
        /// </summary>
        private void inputReceived(object? sender, DeviceInputEventArgs eventArgs)
        {
            string deviceType = eventArgs.Source?.Type.ToString() ?? "Unknown";
            var button = "?";
            if (eventArgs.Type == DeviceInputEventType.Button)
            {
                button = eventArgs.Button.ToString();
            }
            else if (eventArgs.Type == DeviceInputEventType.Axis)
            {
                button = eventArgs.Axis.ToString();
            }
            else if (eventArgs.Type == DeviceInputEventType.POV)
            {
                button = eventArgs.Direction.ToString();
            }
            else { return; }

            var instance = eventArgs.Source?.Instance ?? 0;
            logline = $"{deviceType} {instance}: {button}";
        }

        /// <summary>
        /// Builds the chord for an input, with keyboard modifiers first and the input itself last.
        /// With two held modifiers the array has three entries: indices 0 and 1 for the modifiers
        /// and 2 for the stroke.
        /// </summary>
        private static InputStroke[] getStrokes(DeviceInputEventArgs args)
        {
            int[] mods = getKeyboardModifiers();

            var strokes = new InputStroke[mods.Length + 1];
            // Add modifiers first
            for (int i = 0; i < mods.Length; i++)
            {
                strokes[i] = new InputStroke()
                {
                    Source = args.Source,
                    Type = DeviceType.Keyboard,
                    Modifier = true,
                    RawValue = mods[i]
                };                
            }

            // Add the actual stroke last
            strokes[strokes.Length - 1] = new InputStroke()
            {
                Source = args.Source,
                Type = args.DeviceType,
                EventType = args.Type,
                Modifier = false,
                RawValue = args.Button,
            };

            return strokes;
        }

        /// <summary>
        /// Returns the modifiers of the first detected keyboard that reports any, or an empty array
        /// when none does.
        /// </summary>
        private static int[] getKeyboardModifiers()
        {
            foreach (IDevice device in DeviceDetector.GetDetectedDevices())
            {
                if (device is IKeyboard)
                {
                    int[] mods = ((IKeyboard)device).GetModifiers();
                    if (mods.Length > 0)
                    {
                        return mods;
                    }
                }
            }
            return [];
        }

        /// <summary>
        /// A null input logs a failure line; otherwise the input's setting string is passed through
        /// a Rebind, and the log shows it as stored in Input.
        /// </summary>
        private void dispatch(DeviceInput? deviceInput)
        {
            if (deviceInput == null)
            {
                logline = "Failed to read device input";
                return;
            }
            var rebind = new Rebind();
            rebind.Input = deviceInput.Setting;
            var deviceName = deviceInput.Source.Name;

            logline = $"[{deviceName}] registered [{deviceInput.Name}] read as '{rebind.Input}'";
        }
    }
}
