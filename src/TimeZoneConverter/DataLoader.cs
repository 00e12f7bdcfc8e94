using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace TimeZoneConverter
{
	// Loads the embedded Windows/IANA timezone mappings for TimeZoneConverter
	internal static class DataLoader
	{
		private static MK500IODevices.LogWriter logger = MK500IODevices.LogWriter.SingletonPoint;
		/// <summary>
		/// Populates the bidectional dictionary with the mappings.
		/// </summary>
		public static void Populate(IDictionary<string, string> ianaMap, IDictionary<string, string> windowsMap)
		{
			// Any failure, such as a missing resource, a malformed line or a duplicate key, is
			// only logged, and entries added before it stay in both maps.
			try
			{
				var mapping = GetEmbeddedData("fallover.Data.Mapping.csv.gz");
				var aliases = GetEmbeddedData("fallover.Data.Aliases.csv.gz");

				var aliasDict = new Dictionary<string, string>();

				// Make a dictionary of aliases
				foreach (var line in aliases)
				{
					var fields = line.Split(',');

					// The main alias, which is used as a key in the user-provided dictionary
					var canonicalName = fields[0];

					// Split() with no arguments splits on whitespace, so this column is a
					// space-separated list of names.
					var otherNames = fields[1].Split();

					foreach (var alias in otherNames)
					{
						aliasDict.Add(alias, canonicalName);
					}
				}

				// OK, run through the mappings and do the right thing
				foreach (var line in mapping)
				{
					var fields = line.Split(',');

					var windows = fields[0];
					var territory = fields[1];

					var ianaNames = fields[2].Split();
					string ianaCanonicalName;
					if (!aliasDict.TryGetValue(ianaNames[0], out ianaCanonicalName))
					{
						ianaCanonicalName = ianaNames[0];
					}

					// The windowsMap gets the canonical IANA name

					var windowsKey = $"{territory}|{windows}";
					// The key joins the territory and Windows id with a bar, e.g. "001" and "W"
					// give "001|W". A repeated pair makes Add throw.
					windowsMap.Add(windowsKey, ianaCanonicalName);

					foreach (var ianaName in ianaNames)
					{
						// The first Windows id seen for an IANA name wins, and later rows never
						// overwrite it.
						if (!ianaMap.ContainsKey(ianaName))
						{
							ianaMap.Add(ianaName, windows);
						}
					}
				}

				// Now iterate through the Aliases and add them to the key
				foreach (var kvp in aliasDict)
				{
					if (!ianaMap.ContainsKey(kvp.Key))
					{
						// An alias takes its canonical name's Windows id. A canonical name absent
						// from the mapping rows throws here and ends in the catch.
						ianaMap.Add(kvp.Key, ianaMap[kvp.Value]);
					}
				}
			}
			catch (Exception e)
			{
				logger.LogWrite(MK500IODevices.LogWriter.logLevel.None, $"Populate: {e}");
			}
		}

		/// <summary>
		/// Fetches the embedded data as an IEnumerable of strings.
		/// </summary>
		private static IEnumerable<string> GetEmbeddedData(string resourceName)
		{
			var assembly = Assembly.GetExecutingAssembly();

			// This runs lazily. The resource is opened on first enumeration and closed when the
			// caller's foreach ends.
			using (var compressedStream = assembly.GetManifestResourceStream(resourceName))
			using (var stream = new GZipStream(compressedStream, CompressionMode.Decompress))
			using (var reader= new StreamReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					yield return line;
				}
			}
		}
	}
}
