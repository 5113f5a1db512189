using System;
using System.Threading;

namespace AlvoTro.Device.Linux
{
    /// <summary>
    /// Base for Linux input devices, each read on its own named thread created up front.
    /// </summary>
    public abstract class HidDevice
    {
        // Cast a global net
        public Thread thread;

        /// <summary>
        /// This only gets set when the process matches up the device information from xinput
        /// and can only really be used for identification, as device instance isnt a portable identifier
        /// </summary>
        public int Instance { get; set; }

        protected abstract void runner(object obj);

        object lockObject = new object();
        CancellationTokenSource source = new CancellationTokenSource();
        protected string name = "";
        protected Guid hardwareId = Guid.Empty;
        protected string productId = "";
        protected string vendorId = "";
        protected string deviceFilename = "";

        public HidDevice(string name, string productId, string vendorId, string filename)
        {
            this.name = name;
            this.productId = productId;
            this.vendorId = vendorId;
            this.deviceFilename = filename;
            // The thread is built once here, so Monitor can be called only once per instance; a
            // second Start throws.
            thread = new Thread(runner);
            thread.Name = name;
        }

        public void Monitor()
        {

            source = new CancellationTokenSource();

            thread.Start(source.Token);
        }

        public void Cancel()
        {
            source.Cancel();
            // A device never monitored holds a thread that was never started.
            if (thread.IsAlive) thread.Join();
        }

        /// <summary>
        /// Two devices are equal when they are of the same type and open the same device file.
        /// </summary>
        public bool Equals(IDevice? other)
        {
            if (other == null) return false;
            if (other.GetType() != GetType()) return false;
            if (other is not HidDevice) return false;
            return (other as HidDevice)?.deviceFilename == this.deviceFilename;
        }

        /// <summary>
        /// Cancels the runner without joining it.
        /// </summary>
        public void Dispose()
        {
            source.Cancel();
            lock (lockObject)
            {

            }
        }
    }
}
