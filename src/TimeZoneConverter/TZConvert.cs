using System;
using System.Collections.Generic;

namespace TimeZoneConverter
{
	/// <summary>
	/// Converts between IANA and Windows time zone names with the maps that DataLoader fills, and
	/// numbers the system's time zones for the settings window's time zone list.
	/// </summary>
	public static class TZConvert
	{
		private static readonly Dictionary<string, string> ianaMap = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> windowsMap = new Dictionary<string, string>();

		public static Dictionary<int, string> allTimeZoneIdMap { get; } = new Dictionary<int, string>();
		public static Dictionary<int, string> allTimeZoneDisplayNameMap { get; } = new Dictionary<int, string>();
		public static Dictionary<string, int> allDisplayNameIndexMap { get; } = new Dictionary<string, int>();

		static TZConvert()
		{
			DataLoader.Populate(ianaMap, windowsMap);

			var index = 0;
			foreach (var zone in TimeZoneInfo.GetSystemTimeZones())
			{
				allTimeZoneIdMap[index] = zone.Id;
				allTimeZoneDisplayNameMap[index] = zone.DisplayName;
				allDisplayNameIndexMap[zone.DisplayName] = index;
				index++;
			}
		}

		/// <summary>
		/// DataLoader maps each IANA name, an alias too, to the Windows id of its first row.
		/// </summary>
		public static string IanaToWindows(string ianaTimeZoneName)
		{
			if (ianaMap.TryGetValue(ianaTimeZoneName, out var windowsId))
			{
				return windowsId;
			}

			throw new InvalidTimeZoneException($"\"{ianaTimeZoneName}\" has no Windows time zone.");
		}

		/// <summary>
		/// DataLoader keys the rows by territory and Windows id joined with a bar, e.g. "001|W".
		/// </summary>
		public static string WindowsToIana(string windowsTimeZoneId, string territoryCode)
		{
			if (windowsMap.TryGetValue($"{territoryCode}|{windowsTimeZoneId}", out var ianaName))
			{
				return ianaName;
			}

			throw new InvalidTimeZoneException($"\"{windowsTimeZoneId}\" has no IANA time zone for \"{territoryCode}\".");
		}
	}
}
