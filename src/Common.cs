/*
 * Small helpers for joining strings, checking table headers and reading cells with fallbacks.
 * Number parsing is culture-invariant, so '.' is the decimal mark whatever the device locale.
 */
using System;
using System.Globalization;

public static class Common {
    public static string StringJoin(string separator, params string[] values) {
        return string.Join(separator, values);
    }

    /// <summary>
    /// Checks every wanted name rather than stopping at the first miss, so one call logs all
    /// missing fields.
    /// </summary>
    public static bool ContainsAll(string[] source, bool logMissing, string[] wanted) {
        bool all = true;
        foreach (string w in wanted) {
            if (Array.IndexOf(source, w) < 0) {
                all = false;
                if (logMissing) {
                    Log.W("Missing field: " + w);
                }
            }
        }
        return all;
    }

    /// <summary>
    /// Null or whitespace gives the fallback; any other text comes back trimmed.
    /// </summary>
    public static string StringParse(string s, string fallback) {
        return string.IsNullOrWhiteSpace(s) ? fallback : s.Trim();
    }

    /// <summary>
    /// Allows surrounding spaces and a sign; "2.5" or "" return the fallback.
    /// </summary>
    public static int IntParse(string s, int fallback = 0) {
        int v;
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
    }

    /// <summary>
    /// Takes decimals and exponents, such as "1.5e2" giving 150; "1,5" returns the fallback.
    /// </summary>
    public static float FloatParse(string s, float fallback = 0) {
        float v;
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
    }
}
