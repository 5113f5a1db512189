/*
 * Scripted IDevice that replays a list of recorded input events on its own thread, each after a
 * delay. Monitor starts the thread with a fresh token; the thread then turns replay on and repeats
 * the whole list for as long as monitoring stays set. Stop pauses replay once the current pass
 * ends and Start resumes it, while Cancel ends the thread and waits for it. Two instances are
 * equal when they have the same concrete type and HardwareId.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SharpDX.DirectInput;

namespace AlvoTro.Device;

/// <summary>
/// A device that replays preprogrammed inputs
/// </summary>
public class DummyDevice : IDevice, IDisposable, IEquatable<IDevice>
{
    public Thread thread;
    private bool monitoring = false;
    public DeviceType Type { get; set; }
    /// <summary>
    /// Starting with an empty handler keeps the event non-null, so replay still runs when nothing
    /// external is subscribed.
    /// </summary>
    public event DeviceInputEvent? InputReceived = (_, _) => { };
    private List<PreprogrammedDummyInput> preprogrammedInputs = new();

    public DummyDevice()
    {
        // A Thread can be started only once, so Monitor can be called only once per instance.
        thread = new Thread(runner);
    }

    private object lockObject = new object();

    public Dictionary<Key, bool> activeModifiers { get; } = new Dictionary<Key, bool>
    {
        { Key.LeftControl, false },
        { Key.LeftShift, false },
        { Key.LeftAlt, false },
        { Key.RightControl, false },
        { Key.RightShift, false },
        { Key.RightAlt, false }
    };
    private CancellationTokenSource source = new();
    private object monitorLock = 1;

    /// <summary>
    /// Replays the scripted inputs in a loop while monitoring, from the thread's start until Stop;
    /// Start resumes it. Cancellation ends the thread after the current pass, and any exception
    /// ends it at once.
    /// </summary>
    private void runner(object? obj)
    {
        if (obj == null || obj.GetType() != typeof(CancellationToken))
        {
            throw new Exception("Unable to manage devices without a cancellation token");
        }

        var token = (CancellationToken)obj;
        Start();

        while (!token.IsCancellationRequested)
        {
            // While paused, the thread wakes every 60 ms to check whether replay or cancellation
            // has been requested.
            Thread.Sleep(60);

            try
            {
                while (monitoring && !token.IsCancellationRequested)
                {
                    lock (lockObject)
                    {
                        handlePreprogrammedInputs();
                    }
                }
            }
            catch (Exception)
            {
                break;
            }
        }
    }

    public void Monitor()
    {
        // Replaces the token source, so Cancel and Dispose act on the token the thread is
        // watching.
        source = new CancellationTokenSource();
        thread.Start(source.Token);
    }

    public void Cancel()
    {
        source.Cancel();
        // A device never monitored holds a thread that was never started.
        if (thread.IsAlive) thread.Join();
    }

    public void Start()
    {
        lock (monitorLock)
        {
            monitoring = true;
        }
    }

    public void Stop()
    {
        lock (monitorLock)
        {
            monitoring = false;
        }
    }


    private void handlePreprogrammedInputs()
    {
        foreach (var kvp in preprogrammedInputs)
        {
            if (InputReceived != null)
            {
                // Each input waits its own Delay in milliseconds before firing, so a pass takes
                // the sum of all delays.
                Thread.Sleep(kvp.Delay);
                InputReceived.Invoke(this, kvp.Args);
            }
        }
    }

    public void AddPreprogrammedInputEventArgs(DeviceInputEventArgs args, int delay = 10)
    {
        // Inputs replay in the order they were added.
        preprogrammedInputs.Add(new PreprogrammedDummyInput
        {
            Args = args,
            Delay = delay
        });
    }

    public bool AutoDetected => false;

    public string Name { get; set; } = "";

    public bool IsAlive => thread.IsAlive;

    public Guid HardwareId { get; set; } = Guid.Empty;
    public string ProductId { get; set; } = "";
    public string VendorId { get; set; } = "";
    /// <summary>
    /// Starts at 0, which DeviceManager rejects, so an instance number must be assigned before
    /// registering.
    /// </summary>
    public int Instance { get; set; } = 0;

    public bool Equals(IDevice? other)
    {
        if (other == null) return false;

        // A different IDevice implementation never equals this one, even with the same HardwareId.
        if (other.GetType() != this.GetType()) return false;
        return other.HardwareId == this.HardwareId;
    }

    public void Dispose()
    {
        // Unlike Cancel, this does not wait for the thread to finish.
        source.Cancel();
    }
}

public class PreprogrammedDummyInput
{
    public DeviceInputEventArgs Args { get; set; } = new DeviceInputEventArgs();
    public Int32 Delay { get; set; } = 0;
}
