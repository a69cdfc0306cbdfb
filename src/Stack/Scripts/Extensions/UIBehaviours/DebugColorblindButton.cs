/*
 * Keeps the current vision type for debugging and parses a vision type from text.
 */
using System;

public static class DebugColorblindButton
{
		private static VisionType currentVision = VisionType.normal;

		public static void setColorblindMode(VisionType visionType)
		{
				if (currentVision == visionType)
				{
						return;
				}
				MDebug.LogLtBlue(string.Format("[DebugColorblindButton] vision {0} -> {1}", currentVision, visionType));
				currentVision = visionType;
		}

		public static VisionType visionTypeFromString(string raw)
		{
				if (string.IsNullOrEmpty(raw))
				{
						return VisionType.normal;
				}
				string trimmed = raw.Trim();
				int number;
				// A number is accepted only if VisionType defines it, so 2 gives deuteranopia,
				// while 9 falls through to name matching and ends as normal.
				if (int.TryParse(trimmed, out number) && Enum.IsDefined(typeof(VisionType), number))
				{
						return (VisionType)number;
				}
				foreach (VisionType visionType in Enum.GetValues(typeof(VisionType)))
				{
						string name = visionType.ToString();
						// Prefix matching is case-insensitive and follows declaration order, so p
						// gives protanopia and t gives tritanopia.
						if (string.Equals(name, trimmed, StringComparison.OrdinalIgnoreCase) || name.StartsWith(trimmed, StringComparison.OrdinalIgnoreCase))
						{
								return visionType;
						}
				}
				MDebug.LogOrange("[DebugColorblindButton] unknown vision type: " + raw);
				return VisionType.normal;
		}
}
