/*
 * Parses the process command line into a static flag table. RepackCommandArgs must run first and
 * replaces Args; the getters then read from it. Each value is a string, or true when the flag has
 * no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;

namespace org.ElvoMex.Tools
{
    public class CommandLineArgs
    {
        public static Dictionary<string, object> Args { get; set; } = new();

        public static void RepackCommandArgs(string prefix = "--", string valueDivider = "=")
        {
            Args = new();
            var cmdArguments = Environment.GetCommandLineArgs();
            for (var i = 0; i < cmdArguments.Length; i++)
            {
                if (cmdArguments[i].StartsWith(prefix))
                {
                    var flagValue = "";
                    // A following argument that is not itself a flag becomes the value, and later
                    // iterations ignore it. The divider form is used only when there is no such
                    // argument. Example: "--port 80" and "--port=80 --x" both give port = "80",
                    // and x = true; "--a=1 b" gives key "a=1" with value "b".
                    if (i + 1 < cmdArguments.Length && !cmdArguments[i + 1].StartsWith(prefix))
                    {
                        flagValue = cmdArguments[i + 1];
                    }
                    else if (cmdArguments[i].Contains(valueDivider))
                    {
                        var flagInfo = cmdArguments[i].Split(valueDivider, 2);
                        // Everything after the first divider is the value.
                        flagValue = flagInfo[1];
                        cmdArguments[i] = flagInfo[0];
                    }

                    // A repeated flag keeps its last value. Every occurrence of the prefix is
                    // stripped from the name, not only the leading one.
                    Args[cmdArguments[i].Replace(prefix, "")] =
                        !string.IsNullOrEmpty(flagValue) ? flagValue : true;
                }
            }

            Log.Info("Get Args: " + string.Join(", ", Args.Select(k => $"{k.Key} = {k.Value}")));
        }

        public static object GetArg(string key)
        {
            Args.TryGetValue(key, out var value);
            return value;
        }

        public static string GetFlagString(string key)
        {
            return GetArg(key)?.ToString();
        }

        public static int? GetFlagInt(string key)
        {
            try
            {
                var flagString = GetFlagString(key);
                if (!string.IsNullOrEmpty(flagString))
                {
                    // A flag given without a value holds true, and its text "True" fails to parse,
                    // so this logs an error and returns null, as for a missing flag.
                    return int.Parse(flagString);
                }
            }
            catch (Exception)
            {
                Log.Error($"Parse int flag {key} error");
            }

            return null;
        }

        public static bool GetFlagBool(string key)
        {
            // Checks presence only, so "--debug false" still returns true.
            return Args.ContainsKey(key);
        }
    }
}
