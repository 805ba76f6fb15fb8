// The start: it does Unity's part for the game and no more. It registers the scenes, loads the main scene, runs
// the frame loop and takes the player's commands from standard input (README "Commands"). The game's log lines
// reach standard output through the engine stand-in's Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
	public static class Program
	{
		/// <summary>With the argument "test", a test build: TestManager plays its levels with the auto player and quits.</summary>
		public static void Main(string[] args)
		{
			Start();
			if (args.Contains("test"))
				LevelScene.RunTests();
			string line;
			while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
			{
				try
				{
					if (!Execute(line))
						break;
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			if (!Host.QuitRequested)
				Application.Quit();
		}

		/// <summary>Registers the scenes and loads the main scene, as the engine does at launch.</summary>
		public static void Start()
		{
			MainScene.Register();
			Host.LoadScene(MainScene.Name);
		}

		/// <summary>
		/// One command; false when it is quit. Each command but wait takes one frame, wait the frames of its time.
		/// </summary>
		public static bool Execute(string line)
		{
			string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return true;
			switch (words[0])
			{
				case "call":
					Host.CallMethod(words[1], words[2], words.Length > 3 ? words[3] : null);
					break;
				case "press":
					Press(words[1], words.Length > 2 ? int.Parse(words[2], CultureInfo.InvariantCulture) : 0);
					break;
				case "swipe":
					Swipe(words[1], int.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "wait":
					float seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
					for (int i = (int)Math.Ceiling(seconds / Time.unscaledDeltaTime - 1e-6); i > 0 && !Host.QuitRequested; i--)
						Host.Step();
					return true;
				case "show":
					Console.Write(Show());
					return true;
				case "quit":
					Application.Quit();
					return false;
				default:
					Console.WriteLine("commands: call <object> <method> [arg], press <button> [n], swipe <carousel> <index>, wait <seconds>, show, quit");
					return true;
			}
			Host.Step();
			return true;
		}

		/// <summary>The n-th active button of that name, looked for in the dialog, the popup, the screen, then anywhere.</summary>
		static void Press(string name, int n)
		{
			var sm = UnityEngine.Object.FindObjectOfType<ScreenManager>();
			var places = new Component[] { OpenDialog(), sm?.GetCurrentPopup(), sm?.GetCurrent() }.Where(p => p && p.gameObject.activeInHierarchy)
				.Select(p => p.GetComponentsInChildren<Button>()).Append(UnityEngine.Object.FindObjectsOfType<Button>());
			foreach (var found in places)
			{
				var buttons = found.Where(b => b.name == name).ToList();
				if (n < buttons.Count)
				{
					if (!buttons[n].interactable)
						Console.WriteLine(name + " is not interactable");
					else
						buttons[n].onClick.Invoke();
					return;
				}
			}
			throw new ArgumentException("No active button named " + name);
		}

		/// <summary>
		/// As a drag that brings the carousel's index-th element to its centre: the carousel of that name on the
		/// current screen selects it and tells its screen, as its Update does.
		/// </summary>
		static void Swipe(string carousel, int index)
		{
			var snap = UnityEngine.Object.FindObjectOfType<ScreenManager>().GetCurrent().GetElemByName<ScrollSnap>(carousel);
			snap.SelectedIndex = index;
			typeof(ScrollSnap).GetMethod("PushElementChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(snap, new object[] { index });
		}

		static Dialog OpenDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.IsActive());

		/// <summary>The current screen, popup and dialog, each with the non-empty active texts under it as name=text.</summary>
		public static string Show()
		{
			var sm = UnityEngine.Object.FindObjectOfType<ScreenManager>();
			var dialog = OpenDialog();
			var popup = sm?.GetCurrentPopup();
			var screen = sm?.GetCurrent();
			var dialogTexts = dialog ? Host.ActiveTexts(dialog.gameObject) : new List<string>();
			var popupTexts = popup ? Host.ActiveTexts(popup.gameObject) : new List<string>();
			var screenTexts = screen ? Host.ActiveTexts(screen.gameObject) : new List<string>();
			foreach (var text in dialogTexts.Concat(popupTexts))
				screenTexts.Remove(text);
			string Part(string kind, GUIElement element, List<string> texts) => !element ? "" :
				kind + " " + element.name + "\n" + string.Concat(texts.Where(t => !t.EndsWith("=")).Select(t => "  " + t + "\n"));
			string shown = Part("screen", screen, screenTexts) + Part("popup", popup, popupTexts) + Part("dialog", dialog, dialogTexts);
			return shown.Length > 0 ? shown : "screen (none)\n";
		}
	}
}
