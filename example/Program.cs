// The start: it does Unity's part for the game and no more. It registers the scenes, loads the main scene, runs
// the frame loop and takes the player's commands from standard input (README "Commands"). The game's log lines
// reach standard output through the engine stand-in's Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// What `call` reaches besides sliders and toggles: the methods the scene wires as persistent listeners, as
		/// "object method" (a level slot's tap, the auto player's toggle, the Roll button's release).
		/// </summary>
		static readonly string[] Listeners = { "ChooseLevels SelectLevel", "ChooseTopHits SelectLevel", "AutoPlayer Enable", "GameplayUI StopRollClick" };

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
					Call(words[1], words[2], words.Length > 3 ? words[3] : null);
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
					Console.WriteLine("commands: call <object> <method> [arg], call <slider|toggle> <value>, press <button> [n], swipe <carousel> <index>, wait <seconds>, show, quit");
					return true;
			}
			Host.Step();
			return true;
		}

		/// <summary>
		/// A listener of the list, or the value a player gives a slider or a toggle within reach (its onValueChanged
		/// then fires); anything else is refused.
		/// </summary>
		static void Call(string target, string method, string arg)
		{
			if (Listeners.Contains(target + " " + method))
				Host.CallMethod(target, method, arg);
			else if (arg == null && Reachable<Slider>(target, 0) is Slider slider && slider.interactable)
				slider.value = float.Parse(method, CultureInfo.InvariantCulture);
			else if (arg == null && Reachable<Toggle>(target, 0) is Toggle toggle && toggle.interactable)
				toggle.isOn = bool.Parse(method);
			else
				throw new ArgumentException("call takes " + string.Join(", ", Listeners) + ", or a slider or toggle within reach and its value");
		}

		/// <summary>The onClick of the n-th button of that name within reach, unless it is not interactable.</summary>
		static void Press(string name, int n)
		{
			var button = Reachable<Button>(name, n) ?? throw new ArgumentException("No button named " + name + " within reach");
			if (!button.interactable || !Group(button, group => group.interactable))
				Console.WriteLine(name + " is not interactable");
			else
				button.onClick.Invoke();
		}

		/// <summary>
		/// The n-th active one of that name a player can reach: in the open dialog, else the open popup, else the current
		/// screen, else a shown part of the scene outside them (the HUD, the debug panel); null when there is none.
		/// </summary>
		static T Reachable<T>(string name, int n) where T : Selectable
		{
			var sm = UnityEngine.Object.FindObjectOfType<ScreenManager>();
			var places = new Component[] { OpenDialog(), sm?.GetCurrentPopup(), sm?.GetCurrent() }.Where(p => p && p.gameObject.activeInHierarchy)
				.Select(p => p.GetComponentsInChildren<T>()).Append(UnityEngine.Object.FindObjectsOfType<T>().Where(s => Group(s, group => group.alpha > 0)).ToArray());
			return places.Select(found => found.Where(s => s.name == name).ElementAtOrDefault(n)).FirstOrDefault(s => s != null);
		}

		/// <summary>
		/// Whether the canvas groups above it, up to one that ignores its parents', all allow it: are not transparent (not on a
		/// hidden screen or popup) or are interactable (not on a screen blocked by its popup), as Unity's canvas groups do.
		/// </summary>
		static bool Group(Component c, Func<CanvasGroup, bool> allows)
		{
			for (var t = c.transform; t != null; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is CanvasGroup group && (!allows(group) || group.ignoreParentGroups))
					return allows(group);
			return true;
		}

		/// <summary>
		/// A drag that brings the carousel's index-th element to its centre: the content panel moved by the element's
		/// distance from the centre, told by the ScrollRect to its listeners (ScrollSnap.ScrollRectMoved). The frame's
		/// ScrollSnap.Update then picks the centred element and tells its screen.
		/// </summary>
		static void Swipe(string carousel, int index)
		{
			var snap = UnityEngine.Object.FindObjectOfType<ScreenManager>().GetCurrent().GetElemByName<ScrollSnap>(carousel);
			snap.contentsPanel.anchoredPosition += new Vector2(snap.rectCenter.position.x - snap.contents[index].position.x, 0);
			snap.rectPanel.onValueChanged.Invoke(new Vector2(index / Mathf.Max(1f, snap.contents.Count - 1), 0));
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
