using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// Shared helpers: command-line switches, settings look-ups, logging and the update checks.
/// </summary>
static class Module1
{
    /// <summary>
    /// Extra milliseconds added to every serial timeout (the -addlatency switch).
    /// </summary>
    public static uint g_TimeoutExtension;

    // Switches are written "-name" and take the next argument as their value, for example
    // "-p 3" or "-logfile log.txt". A switch followed by another switch has no value.
    private static int FindSwitch(string[] args, string name)
    {
        if (args == null)
        {
            return -1;
        }
        // The match is exact and case-sensitive, and when a switch is repeated only the first one
        // counts.
        return Array.IndexOf(args, "-" + name);
    }

    public static bool InArguments(string[] args, string name)
    {
        return FindSwitch(args, name) >= 0;
    }

    public static string GetStringArg(string[] args, string name)
    {
        int i = FindSwitch(args, name);
        // A value beginning with '-' is read as the next switch, so a negative number cannot be
        // passed and GetIntegerArg returns -1 for it.
        if ((i < 0) || (i + 1 >= args.Length) || args[i + 1].StartsWith("-"))
        {
            return "";
        }
        return args[i + 1];
    }

    /// <summary>
    /// Returns -1 when the switch is absent or its value is not a number.
    /// </summary>
    public static int GetIntegerArg(string[] args, string name)
    {
        int value;
        if (int.TryParse(GetStringArg(args, name), out value))
        {
            return value;
        }
        return -1;
    }

    public static string GetStringForKey(Dictionary<string, string> settings, string key)
    {
        string value;
        if ((settings != null) && settings.TryGetValue(key, out value))
        {
            return value;
        }
        return "";
    }

    public static int GetIntForKey(Dictionary<string, string> settings, string key)
    {
        // A missing key gives "", which Convert.ToInt32 rejects with a FormatException.
        return Convert.ToInt32(GetStringForKey(settings, key));
    }

    public static bool GetBooleanForKey(Dictionary<string, string> settings, string key)
    {
        return GetStringForKey(settings, key).Equals("True", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes a time-stamped line to the debug log when logging is enabled. Level 2 is the serial
    /// traffic and level 3 the main form's handling of it.
    /// </summary>
    public static void DebugPrintWithLogging(string text, int level, StreamWriter log, bool enabled)
    {
        System.Diagnostics.Debug.WriteLine(text);
        if (enabled && (log != null))
        {
            try
            {
                // Locking the writer keeps lines from several threads whole, and flushing each
                // line keeps it in the file if the program stops abruptly.
                lock (log)
                {
                    log.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + text);
                    log.Flush();
                }
            }
            catch (Exception)
            {
                // the log may be closed by another thread
            }
        }
    }

    /// <summary>
    /// The text a key press gives, modifiers first: "Ctrl+Shift+D", "Shift+Left", "Up".
    /// </summary>
    public static string GetStringForKeypress(KeyEventArgs e)
    {
        // Modifiers always come in the order Ctrl, Alt, Shift, so one chord always gives the same
        // text.
        string s = "";
        if (e.Control)
        {
            s += "Ctrl+";
        }
        if (e.Alt)
        {
            s += "Alt+";
        }
        if (e.Shift)
        {
            s += "Shift+";
        }
        return s + e.KeyCode.ToString();
    }

    public static string GetApplicationVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// Positive when version a is newer than b, negative when older, 0 when equal. Missing parts
    /// count as 0; a part that is not a number throws a FormatException.
    /// </summary>
    public static int CompareVersions(string a, string b)
    {
        string[] pa = a.Trim().Split('.');
        string[] pb = b.Trim().Split('.');
        // Parts compare as numbers, so "1.10" is newer than "1.9", and "1.2" equals "1.2.0".
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            int va = (i < pa.Length) ? Convert.ToInt32(pa[i]) : 0;
            int vb = (i < pb.Length) ? Convert.ToInt32(pb[i]) : 0;
            if (va != vb)
            {
                return va.CompareTo(vb);
            }
        }
        return 0;
    }

    /// <summary>
    /// The value of the first "key=value;" field in the text, the key matched without case and
    /// only as a whole name, so "version" does not match "numericalversion". "" when absent.
    /// </summary>
    public static string GetFieldFromDictionary(string text, string key)
    {
        // The look-behind rejects a key preceded by a letter, digit or underscore. The value runs
        // to the next ';' or line break, so "Version = 1.2 ;" gives "1.2".
        Match m = Regex.Match(text, @"(?<![A-Za-z0-9_])" + Regex.Escape(key) + @"\s*=([^;\r\n]*)", RegexOptions.IgnoreCase);
        return m.Success ? m.Groups[1].Value.Trim() : "";
    }

    public static string ReplaceSpacesWithUnderscores(string s)
    {
        return s.Replace(" ", "_");
    }

    /// <summary>
    /// Removes every RTF group holding the tag, taking in the given number of enclosing brace
    /// levels; an image attachment is written "{{\NeXTGraphic name ...}...}", two levels.
    /// </summary>
    public static string DeleteRTFTag(string rtf, string tag, int levels)
    {
        int index = rtf.IndexOf(tag);
        while (index >= 0)
        {
            int start = index;
            int depth = 0;
            // Walks back from the tag until the given number of unclosed '{' have been passed. A
            // '}' met on the way closes a sibling group and raises the count still needed. With
            // levels 2 in "{{\NeXTGraphic a}b}", start lands on the first '{'.
            while ((start > 0) && (depth < levels))
            {
                start--;
                if (rtf[start] == '{')
                {
                    depth++;
                }
                else if (rtf[start] == '}')
                {
                    depth--;
                }
            }
            // With too few enclosing groups the text is returned as it is, leaving this tag and
            // any later ones in place.
            if (depth < levels)
            {
                return rtf;
            }
            int end = start;
            depth = 0;
            // Scans from the outer '{' to its matching '}', and the removal takes in both braces.
            // If the text ends before the group closes, everything from start to the end is
            // removed.
            do
            {
                if (rtf[end] == '{')
                {
                    depth++;
                }
                else if (rtf[end] == '}')
                {
                    depth--;
                }
                end++;
            } while ((depth > 0) && (end < rtf.Length));
            rtf = rtf.Remove(start, end - start);
            // The search restarts from the beginning because Remove shifts every later index.
            index = rtf.IndexOf(tag);
        }
        return rtf;
    }

    /// <summary>
    /// Accepts the update server's certificate only when it validates without any error.
    /// </summary>
    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
