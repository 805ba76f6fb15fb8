// Stands in for Mgl.I18n, the i18n library: looks keys up in Locales/<locale>.json of the game's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Mgl
{
	public class I18n
	{
		private const string locale = "en-US";
		private static Dictionary<string, string> texts;

		/// <summary>
		/// The text for the key, formatted with the arguments; the key itself (formatted, when
		/// arguments are given and it formats) when the locale file has no text for it.
		/// </summary>
		public string __(string key, params object[] args)
		{
			string text;
			if (key != null && Texts().TryGetValue(key, out text))
				return args == null || args.Length == 0 ? text : string.Format(text, args);
			if (key == null || args == null || args.Length == 0)
				return key;
			try { return string.Format(key, args); }
			catch (FormatException) { return key; }
		}

		private static Dictionary<string, string> Texts()
		{
			if (texts != null)
				return texts;
			texts = new Dictionary<string, string>();
			string file = FindLocaleFile("Locales/" + locale + ".json");
			if (file == null)
				return texts;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					texts[p.Name] = p.Value.GetString();
			return texts;
		}

		/// <summary>
		/// Resources beside the program first, then a src/Resources folder above the program or
		/// the current directory.
		/// </summary>
		private static string FindLocaleFile(string relative)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", relative);
			if (File.Exists(file))
				return file;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					file = Path.Combine(dir.FullName, "src", "Resources", relative);
					if (File.Exists(file))
						return file;
				}
			return null;
		}
	}
}
