/*
 * Implements ILogger with empty bodies, so every message and exception passed in is discarded,
 * whatever its log type or level.
 */
using System;

namespace AlvoTro.Platform
{
    public class DebugLogger : ILogger
    {
        public void Debug(string message, LogType type, LogLevel level = LogLevel.Normal)
        {
        }

        public void Error(string message, Exception? e = null, LogLevel level = LogLevel.Low)
        {
        }

        public void Info(string message, LogLevel level = LogLevel.High)
        {
        }

        public void Warn(string message, LogLevel level = LogLevel.Normal)
        {
        }
    }
}
