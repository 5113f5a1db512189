/*
 * Turns mouse button presses and releases in the main window into button events numbered 0 for
 * left, 1 for right, 2 for middle, and 3 and 4 for the two extra buttons. Presses are taken from
 * the pointer event's update kind. Releases are found by comparing per-button held flags with the
 * buttons the pointer still reports as down. Both handlers also run on every pointer move, and
 * Monitor must be called before any events arrive.
 */
using System;
using GarviNex.Views;
using AlvoTro.Device;

namespace GarviNex;

public class AvaloniaMouse : IDevice
{
    private bool autoDetected = false;
    public int Instance { get; set; } = 1;
    public string Name => "Mouse";
    /// <summary>
    /// Constant, so Equals treats every AvaloniaMouse as the same device.
    /// </summary>
    public Guid HardwareId => Guid.Parse("e8930ff8-6e15-4a7f-9caa-b9e086d2db2f");
    public string ProductId => "0000";
    public string VendorId => "0000";
    public DeviceType Type => DeviceType.Mouse;
    public bool AutoDetected => autoDetected;


    public AvaloniaMouse()
    {
    }

    // Need to track buttons manually because Avalonia will often report buttons were
    // released that were never pressed.
    private bool leftDown = false;
    private bool middleDown = false;
    private bool rightDown = false;
    private bool btn4Down = false;
    private bool btn5Down = false;
    public bool IsAlive => true;

    public void Monitor()
    {
        var mainWindow = MainWindow.GetMainWindow();
        if (mainWindow is not null)
        {
            mainWindow.PointerPressed += onPointerPressed;
            mainWindow.PointerReleased += onPointerReleased;
            // A button pressed or released while another is held comes as a pointer move.
            mainWindow.PointerMoved += onPointerPressed;
            mainWindow.PointerMoved += onPointerReleased;
        }
    }

    public void Cancel()
    {
        var mainWindow = MainWindow.GetMainWindow();
        if (mainWindow is not null)
        {
            mainWindow.PointerPressed -= onPointerPressed;
            mainWindow.PointerReleased -= onPointerReleased;
            mainWindow.PointerMoved -= onPointerPressed;
            mainWindow.PointerMoved -= onPointerReleased;
        }
    }

    /// <summary>
    /// Reports the button whose press raised the event and marks it down; buttons already held
    /// are not reported again.
    /// </summary>
    private void onPointerPressed(object sender, Avalonia.Input.PointerEventArgs args)
    {
        var mainWindow = MainWindow.GetMainWindow();
        // Only the update kind is read from this point in the press handler.
        var pp = args.GetCurrentPoint(mainWindow);
        int button = -1;

        if (pp.Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.LeftButtonPressed)
        {
            button = 0;
            leftDown = true;
        }

        if (pp.Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.RightButtonPressed)
        {
            button = 1;
            rightDown = true;
        }

        if (pp.Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.MiddleButtonPressed)
        {
            button = 2;
            middleDown = true;
        }

        if (pp.Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.XButton1Pressed)
        {
            button = 3;
            btn4Down = true;
        }

        if (pp.Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.XButton2Pressed)
        {
            button = 4;
            btn5Down = true;
        }

        // On a plain pointer move the update kind matches none of the checks above, so button
        // stays -1 and nothing is raised.
        if (button >= 0)
        {
            var inputArgs = MouseInputEventArgs.CreateButton(button, true, this);
            // Invoked without a null check because the event starts with a no-op handler.
            InputReceived(this, inputArgs);
        }
    }

    private void onPointerReleased(object sender, Avalonia.Input.PointerEventArgs args)
    {
        var mainWindow = MainWindow.GetMainWindow();
        var pp = args.GetCurrentPoint(mainWindow);

        // Example: with leftDown set, an event whose properties no longer show the left button
        // pressed clears leftDown and raises button 0, released. A button whose flag is false is
        // skipped whatever the event says.
        int button = -1;
        if (leftDown && !pp.Properties.IsLeftButtonPressed)
        {
            button = 0;
            leftDown = false;
        }

        if (rightDown && !pp.Properties.IsRightButtonPressed)
        {
            button = 1;
            rightDown = false;
        }

        if (middleDown && !pp.Properties.IsMiddleButtonPressed)
        {
            button = 2;
            middleDown = false;
        }

        if (btn4Down && !pp.Properties.IsXButton1Pressed)
        {
            button = 3;
            btn4Down = false;
        }

        if (btn5Down && !pp.Properties.IsXButton2Pressed)
        {
            button = 4;
            btn5Down = false;
        }

        if (button >= 0)
        {
            var inputArgs = MouseInputEventArgs.CreateButton(button, false, this);
            InputReceived(this, inputArgs);
        }
    }

    /// <summary>
    /// Same rule as the keyboard: same class and HardwareId, so all instances of this class compare
    /// equal.
    /// </summary>
    public bool Equals(IDevice? other)
    {
        if (other is null)
        {
            return false;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return other.HardwareId == HardwareId;
    }

    public void Dispose()
    {
        var mainWindow = MainWindow.GetMainWindow();
        if (mainWindow is not null)
        {
            mainWindow.PointerPressed -= onPointerPressed;
            mainWindow.PointerReleased -= onPointerReleased;
            mainWindow.PointerMoved -= onPointerPressed;
            mainWindow.PointerMoved -= onPointerReleased;
        }
    }

    /// <summary>
    /// Starts with an empty handler so the pointer handlers can raise it directly.
    /// </summary>
    public event DeviceInputEvent? InputReceived = (_, _) => { };
}
