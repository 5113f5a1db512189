/*
 * Logging contract whose default levels differ per method: errors default to Low, info to High and
 * warnings to Normal, and Debug also needs a LogType.
 */
using System;

namespace AlvoTro.Platform
{
    public interface ILogger
    {
        void Error(String message, Exception e = null, LogLevel level = LogLevel.Low);
        void Info(String message, LogLevel level = LogLevel.High);
        void Warn(String message, LogLevel level = LogLevel.Normal);
        void Debug(String message, LogType type, LogLevel level = LogLevel.Normal);
    }
}
