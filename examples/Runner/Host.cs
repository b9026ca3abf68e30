// Reads the runner's commands (screen, click, type, press, hold, release, axis, wait, until,
// quit) and drives the engine's frames with them.
using System;
using System.IO;
using UnityEngine;

namespace Runner
{
	public static class Host
	{
		/// <summary>A fresh start of the game: the scenes registered, "menu" loaded and shown.</summary>
		public static void Start()
		{
			Engine.Reset();
			Scenes.Register();
			Application.LoadLevel("menu");
			Engine.Frame();
			Engine.Frame();
		}

		/// <summary>An element's text contains text, as drawn or as printed (newlines as \n).</summary>
		static bool Shows(string text)
		{
			foreach (ScreenElement e in GUI.Shown)
				if (e.Text.Contains(text) || e.ToString().Contains(text)) return true;
			return false;
		}

		static bool HasButton(string text)
		{
			foreach (ScreenElement e in GUI.Shown)
				if (e.Kind == "button" && e.Text == text) return true;
			return false;
		}

		/// <summary>Splits "TEXT [N]": a last word that is a number is N; quotes keep TEXT whole.</summary>
		static string TextAndNumber(string rest, int fallback, out int n)
		{
			n = fallback;
			rest = rest.Trim();
			if (rest.Length > 1 && rest.StartsWith("\""))
			{
				int end = rest.IndexOf('"', 1);
				if (end > 0)
				{
					if (end + 1 < rest.Length) int.TryParse(rest.Substring(end + 1).Trim(), out n);
					return rest.Substring(1, end - 1);
				}
			}
			int space = rest.LastIndexOf(' ');
			int parsed;
			if (space > 0 && int.TryParse(rest.Substring(space + 1), out parsed))
			{
				n = parsed;
				return rest.Substring(0, space);
			}
			return rest;
		}

		/// <summary>Runs one command; false when it asks to end. A click or a typing runs its frame and
		/// one more, so that the screen shows what it did.</summary>
		public static bool Execute(string line, TextWriter output)
		{
			line = line.Trim();
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? string.Empty : line.Substring(space + 1);
			int n;
			switch (command)
			{
				case "screen":
					foreach (ScreenElement e in GUI.Shown) output.WriteLine(e);
					break;
				case "click":
					string text = TextAndNumber(rest, 1, out n);
					if (!HasButton(text)) output.WriteLine("no button " + text);
					GUI.Click(text, n);
					Engine.Frame();
					Engine.Frame();
					break;
				case "type":
					space = rest.IndexOf(' ');
					GUI.Type(int.Parse(space < 0 ? rest : rest.Substring(0, space)), space < 0 ? string.Empty : rest.Substring(space + 1));
					Engine.Frame();
					Engine.Frame();
					break;
				case "press":
					Input.Press(rest);
					Engine.Frame();
					Input.Release(rest);
					break;
				case "hold":
					Input.Press(rest);
					break;
				case "release":
					Input.Release(rest);
					break;
				case "axis":
					space = rest.LastIndexOf(' ');
					Input.SetAxis(rest.Substring(0, space), float.Parse(rest.Substring(space + 1), System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "wait":
					for (int i = int.Parse(rest); i > 0; i--) Engine.Frame();
					break;
				case "until":
					string wanted = TextAndNumber(rest, 20000, out n);
					bool found = Shows(wanted);
					for (int i = 0; i < n && !found; i++)
					{
						Engine.Frame();
						found = Shows(wanted);
					}
					output.WriteLine((found ? "found " : "not found ") + wanted);
					break;
				case "quit":
					return false;
				case "":
					break;
				default:
					output.WriteLine("unknown command " + command);
					break;
			}
			return true;
		}
	}
}
