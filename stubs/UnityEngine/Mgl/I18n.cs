// Stands in for Mgl.I18n, the i18n library: looks keys up in Locales/<locale>.json of the game's Resources (copied beside the program).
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
			if (Texts().TryGetValue(key, out text))
				return args == null || args.Length == 0 ? text : string.Format(text, args);
			if (args == null || args.Length == 0)
				return key;
			try { return string.Format(key, args); }
			catch (FormatException) { return key; }
		}

		private static Dictionary<string, string> Texts()
		{
			if (texts != null)
				return texts;
			texts = new Dictionary<string, string>();
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Locales", locale + ".json");
			if (!File.Exists(file))
				return texts;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					texts[p.Name] = p.Value.GetString();
			return texts;
		}
	}
}
