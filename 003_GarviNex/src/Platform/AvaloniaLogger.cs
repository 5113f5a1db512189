/*
 * Writes timestamped, tagged log lines to a file opened through the platform and sends Console
 * output into the same file. The log-kind flags and verbosity level are read from the platform on
 * every call, so changes there apply at once. Each public method drops a message whose level
 * exceeds the platform level, adds a tag, and hands it to writeLine. writeLine prepends the
 * timestamp and writes under a lock with an immediate flush.
 */
using AlvoTro.Platform;

namespace GarviNex.Platform;

public class AvaloniaLogger : ILogger {
    private StreamWriter? _logWriter;
    private string _filename;
    private IPlatform _platform;
    private LogType _logType => _platform.LogType;
    private LogLevel _logLevel => _platform.LogLevel;
    /// <summary>
    /// Start point for the elapsed time shown when the Time flag is set.
    /// </summary>
    private DateTime _start = DateTime.Now;
    private object writeLock = new object();

    public AvaloniaLogger(IPlatform platform, string filename) {
        _filename = filename;
        _platform = platform;
        try {
            setWriter();
        }
        catch {
            // If the log file cannot be opened, the whole process exits with code 1.
            Environment.Exit(1);
        }
    }

    private static string formatElapsed(TimeSpan ts) {
        // TicksPerMillisecond / 1000 is 10 ticks per microsecond. Example: 3723.5 s is
        // 3,723,500,000 µs, which splits into 1 h, 2 min, 3 s and 500000 µs and prints as
        // "0001:02:03.500000".
        long micros = ts.Ticks / (TimeSpan.TicksPerMillisecond / 1000);
        long nh = Math.Min(micros / 3600000000L, 9999); // Rather than including any more
        // digits, stop rolling over at 9999 hours.
        micros -= nh * 3600000000L;
        int nm = (int) (micros / 60000000L);
        micros -= nm * 60000000L;
        int ns = (int) (micros / 1000000L);
        int nu = (int) (micros % 1000000L);
        return String.Format("{0:0000}:{1:00}:{2:00}.{3:000000}", nh, nm, ns, nu);
    }

    private string getTimestamp() {
        string ctimestr = "";

        if ((_logType & LogType.UTC) != 0) {
            ctimestr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ") ?? "";
        }    

        if ((_logType & LogType.Time) != 0) {
            // With both flags set, the two parts are joined by "+"; with neither, the result is an
            // empty string without brackets.
            ctimestr += (ctimestr.Length == 0 ? "" : "+") + formatElapsed(DateTime.Now - _start);
        }

        if (ctimestr != "")
            return "[" + ctimestr + "]";
        else
            return "";
    }

    private string getSingleTypeString(LogType type) {
        if ((_logType & LogType.Debug) != 0) {
            return LogType.Debug.ToString().ToUpper();
        }
        else if ((_logType & LogType.Info) != 0) {
            return LogType.Debug.ToString().ToUpper();
        }
        else if ((_logType & LogType.Error) != 0) {
            return LogType.Debug.ToString().ToUpper();
        }
        else if ((_logType & LogType.UTC) != 0) {
            return LogType.Debug.ToString().ToUpper();
        }


        return _logType.ToString().ToUpper();
    }

    public void Error(string message, Exception? e = null, LogLevel logLevel = LogLevel.Silent) {
        // A message is kept only when its level does not exceed the platform level, so raising the
        // platform level lets more messages through.
        if (logLevel > _logLevel)
            return;
        if (e == null)
            writeLine("[ERROR] " + message);    
        else {
            writeLine("[ERROR] " + message + ":");

            writeLine($"\t{e}");
            if (e.StackTrace != null)
                writeLine(e.StackTrace ?? "");
        }
    }

    public void Info(string message, LogLevel logLevel = LogLevel.Normal) {
        if (logLevel > _logLevel)
            return;
        writeLine("[INFO] " + message);
    }

    public void Warn(string message, LogLevel logLevel = LogLevel.Low) {
        if (logLevel > _logLevel)
            return;
        writeLine("[WARNING] " + message);
    }

    public void Debug(string message, LogType type, LogLevel logLevel = LogLevel.Low) {
        if (logLevel > _logLevel)
            return;
        // Debug output also needs the message's type to share at least one flag with the platform
        // LogType.
        if ((_logType & type) != 0) {
            writeLine($"[DEBUG][{getSingleTypeString(type)}] {message}");
        }
    }

    private void writeLine(string output, bool addTimeStamp = true) {
        if (_logWriter == null)
            return;

        // setWriter deletes the file before reopening it, so a reopen discards earlier log lines.
        if (!_logWriter.BaseStream.CanWrite) {
            setWriter();
        }

        try {
            if (addTimeStamp)
                output = getTimestamp() + output;

            // The timestamp is built outside the lock; only the write and flush are serialized,
            // and a write error is swallowed here.
            lock(writeLock) {
                _logWriter?.WriteLine(output ?? "");
                _logWriter?.Flush();
            }        
        }
        catch {
        }
    }

    private void setWriter() {
        _platform.FileDelete(_filename);
        var stream = _platform.FileOpenWrite(_filename);
        _logWriter = new StreamWriter(stream);
        // After SetOut, anything written to Console also lands in the log file.
        Console.SetOut(_logWriter);
    }
}
