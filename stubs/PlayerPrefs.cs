// Stand-in for PreviewLabs.PlayerPrefs: a store of strings by key. It is read from PlayerPrefs.txt
// beside the program when first used; Flush writes every key back, so a new process reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
		static readonly Dictionary<string, string> values = File.Exists(path)
			? File.ReadAllLines(path).Select(line => line.Split(':')).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
			: new Dictionary<string, string>();

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static string GetString(string key)
		{
			return values.TryGetValue(key, out string value) ? value : string.Empty;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static void Flush()
		{
			File.WriteAllLines(path, values.Select(p => Uri.EscapeDataString(p.Key) + ":" + Uri.EscapeDataString(p.Value)));
		}
	}
}
