// Stand-in for UnityEngine.Time, Debug, Random, Application, PlayerPrefs and UnityEngine.SceneManagement:
// simulated time advanced by the host, logs kept for the host, PlayerPrefs in a file under the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>All times are simulated: the host advances them by a fixed step per frame.</summary>
	public static class Time
	{
		internal static double now, unscaled, fixedNow;
		internal static float step = 1 / 60f;
		internal static bool inFixedStep;

		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime => inFixedStep ? fixedDeltaTime : step * timeScale;
		public static float smoothDeltaTime => step * timeScale;
		public static float unscaledDeltaTime => step;
		public static float time => (float)(inFixedStep ? fixedNow : now);
		public static float realtimeSinceStartup => (float)unscaled;
		public static int frameCount { get; internal set; }
	}

	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Host.Write(LogType.Log, message);
		public static void LogWarning(object message) => Host.Write(LogType.Warning, message);
		public static void LogError(object message) => Host.Write(LogType.Error, message);
		public static void LogException(Exception exception) => Host.Write(LogType.Exception, exception);
	}

	/// <summary>Seedable; a fresh run starts from the same seed.</summary>
	public static class Random
	{
		static System.Random rng = new System.Random(0);
		public static void InitState(int seed) => rng = new System.Random(seed);
		public static float value => (float)rng.NextDouble();
		public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.Android;

		/// <summary>The folder named by UNITY_DATA_PATH (default: a folder under the temp dir); created on use.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unity-standin-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		/// <summary>Saves PlayerPrefs and raises Host.QuitRequested; the host ends the run.</summary>
		public static void Quit()
		{
			PlayerPrefs.Save();
			Host.QuitRequested = true;
			Debug.Log("Application.Quit");
		}
	}

	/// <summary>Kept in PlayerPrefs.json in the persistent data folder; written by Save (and on Quit).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> Data => data ??= File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
		internal static void Forget() => data = null;

		static string Get(string key, char kind) => Data.TryGetValue(key, out var v) && v[0] == kind ? v.Substring(1) : null;
		public static void SetString(string key, string value) => Data[key] = "s" + value;
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static void SetInt(string key, int value) => Data[key] = "i" + value.ToString(CultureInfo.InvariantCulture);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetFloat(string key, float value) => Data[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture);
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, 'f') is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void Save() { if (data != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(data)); }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Scenes are built by builders registered with the host; a load happens at the end of the frame.</summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName, null);
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			Host.RequestLoad(sceneName, op);
			return op;
		}
	}
}
