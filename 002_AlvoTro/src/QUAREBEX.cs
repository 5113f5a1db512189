using System.Collections.Generic;
using System.Diagnostics;

namespace AlvoTro
{
    public static class QUAREBEX
    {
        /// <summary>
        /// A set of Stopwatch objects.
        /// </summary>
        static Dictionary<string, Stopwatch> watchers = new Dictionary<string, Stopwatch>();
        /// <summary>
        /// Time in msec since last Mark call.
        /// </summary>
        static long sinceLastMark = 0;
        /// <summary>
        /// History list, appended contstantly.
        /// </summary>
        static List<string> history = new List<string>();

        /// <summary>
        /// Start a Stopwatch with the given name.
        /// </summary>
        /// <param name="name"></param>
        public static void Start(string name)
        {
            // Each name gets one Stopwatch for the life of the process; later calls resume it
            // rather than reset it, so elapsed time accumulates across every Start/Stop pair.
            if (!watchers.ContainsKey(name))
            {
                watchers.Add(name, new Stopwatch());
            }
            watchers[name].Start();
        }

        /// <summary>
        /// Stop a Stopwatch with the given name and record its history.
        /// </summary>
        /// <param name="name"></param>
        public static void Stop(string name)
        {
            // Throws KeyNotFoundException if Start was never called with this name.
            watchers[name].Stop();
            history.Add($"TIME {name}: {watchers[name].ElapsedMilliseconds} msec");
        }

        /// <summary>
        /// Record a specific event in the history.
        /// </summary>
        /// <param name="message"></param>
        public static void Mark(string message = "")
        {
            try
            {
                string name = "mark";
                // The first Mark starts the watch, so it reports about 0 msec for both values.
                if (!watchers.ContainsKey(name))
                {
                    Start(name);
                }
                // Shows the interval since the previous Mark and the total; the "mark" watch is
                // started once and never stopped.
                history.Add($"TIME {name}: {message}({watchers[name].ElapsedMilliseconds - sinceLastMark} msec / {watchers[name].ElapsedMilliseconds} msec)");
                // Stored so the next Mark can report only the time since this one.
                sinceLastMark = watchers[name].ElapsedMilliseconds;
            }
            catch
            {
                
            }
        }

        public static void Recap()
        {
            foreach (var item in history)
            {
            }
        }
    }
}
