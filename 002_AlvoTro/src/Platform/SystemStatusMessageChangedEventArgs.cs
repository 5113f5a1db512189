/*
 * Carries the new status message text to SystemStatusMessageChanged handlers.
 */
using System;

namespace AlvoTro.Platform
{
    public class SystemStatusMessageChangedEventArgs : EventArgs
    {
        public string Message = "";

        public SystemStatusMessageChangedEventArgs(string message)
        {
            Message = message;
        }
    }
}
