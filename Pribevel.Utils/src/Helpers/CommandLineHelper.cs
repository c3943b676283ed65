/*
 * Turns an argument array into a case-insensitive map from each "--" option to the token after it,
 * or to null when that token starts with "-" or is absent. Tokens that are neither options nor
 * consumed values are dropped.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Utils.Helpers
{
    public static class CommandLineHelper
    {
        public static Dictionary<string, string> ParseCommandArgs(string[] args)
        {
            var commands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var len = args.Length;
            // Skip first item as this is the command verb
            for (var index = 1; index < len; index++)
            {
                var arg = args[index];
                if (!arg.StartsWith("--"))
                {
                    continue;
                }

                string value = null;

                var nextIndex = index + 1;

                if (nextIndex < len && !args[nextIndex].StartsWith("-"))
                {
                    value = args[nextIndex];
                    index++;
                }

                // Add throws if an option repeats, even in different case.
                commands.Add(arg, value);
            }

            return commands;
        }
    }
}
