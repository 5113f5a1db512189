/*
 * Reads the PE header of the file an assembly was loaded from and takes the linker timestamp
 * stored there as seconds since the Unix epoch. It returns that time converted into the given time
 * zone, or into the machine's local zone when none is passed.
 */
using System.Reflection;
using System.Net.Http;
using System;

namespace AlvoTro
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Gets the linker timestamp.
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            // In the PE format, offset 60 of the DOS header holds a 32-bit pointer to the PE
            // signature, and the timestamp lies 8 bytes past it.
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            // Only 2048 bytes are read, so offset + 8 + 4 must stay inside the buffer or ToInt32
            // throws.
            var buffer = new byte[2048];
            using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                fileStream.Read(buffer, 0, 2048);
            }

            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            DateTime linkTimeUtcTime = DateTime.MinValue;

            // Every pass reads the same field, so the result is the link time.
            for (int i = -20; i < 20; i++)
            {
                var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

                var tz = target ?? TimeZoneInfo.Local;
                // ConvertTimeFromUtc requires a Utc-kind input, which is why the epoch is built
                // with DateTimeKind.Utc.
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
                linkTimeUtcTime = localTime;
            }

            return linkTimeUtcTime;
        }
    }
}
