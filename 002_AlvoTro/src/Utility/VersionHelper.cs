/*
 * Finds the first run of two or three dot-separated numbers anywhere in a string. It strips
 * leading zeros from each part and parses the result into a Version. It returns null when nothing
 * matches, when parsing fails, or when matching throws, as it does on null input.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AlvoTro.Utility
{
    /// <summary>
    /// A Version parser class for normalizing the beginning portion of 
    /// a given string into a Version object.
    /// </summary>
    public static class VersionHelper
    {
        public static Version? ExtractVersion(string input)
        {
            try
            {
                // The second number is required and the third optional. So "v1.2" yields 1.2 and
                // "1.02.003" yields 1.2.3, while a lone "7" does not match.
                var pattern = @"(\d+)(?:\.(\d+))(?:\.(\d+))?\b";
                var regex = new Regex(pattern);

                Match match = regex.Match(input);

                if (!match.Success)
                {
                    return null;
                }

                var parts = new List<string>();

                for (int i = 1; i <= 3; i++)
                {
                    string part = match.Groups[i].Value;
                    if (string.IsNullOrEmpty(part))
                    {
                        break;
                    }

                    // A part made only of zeros trims to empty, so it is set back to "0"; for
                    // example, "1.00" gives 1.0.
                    part = part.TrimStart('0');
                    if (part == "")
                    {
                        part = "0";
                    }
                    parts.Add(part);
                }

                var version = string.Join(".", parts);

                Version? parsedVersion = null;

                // This fails, for example, when a part exceeds the int range, as in
                // "1.99999999999", and the method then returns null.
                if (Version.TryParse(version, out parsedVersion))
                {
                    return parsedVersion;
                }
            }
            catch (Exception ex)
            {
                return null;
            }

            return null;
        }
    }
}
