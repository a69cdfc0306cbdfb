/*
 * Reads the value that follows a named flag on the process command line.
 */
using System;
using System.Globalization;

public static class BuildTimeConfig
{
		public static string runTimeArgForFlag(string flag, string defaultValue)
		{
				string[] args = Environment.GetCommandLineArgs();
				for (int i = 1; i < args.Length; i++)
				{
						if (!string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase))
						{
								continue;
						}
						// A flag with no value after it reads as YES. A following negative number
						// such as -5 counts as a value, not as a flag.
						if (i + 1 < args.Length && !isFlag(args[i + 1]))
						{
								return args[i + 1];
						}
						return "YES";
				}
				return defaultValue;
		}

		private static bool isFlag(string arg)
		{
				if (arg.Length < 2 || arg[0] != '-')
				{
						return false;
				}
				double number;
				return !double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		}
}
