// Stand-in of Unity 4's immediate-mode GUI: each OnGUI pass records what it draws as the screen;
// a button returns true when the host clicked it, a field returns the text the host typed.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ScreenElement
	{
		public string Kind;
		public string Text;
		public override string ToString() { return Kind + ": " + Text.Replace("\n", "\\n"); }
	}

	public static class GUI
	{
		public static GUISkin skin;
		static List<ScreenElement> drawing = new List<ScreenElement>();
		static List<ScreenElement> shown = new List<ScreenElement>();
		static string clickText;
		static int clickIndex;
		static int typeIndex;
		static string typeText;
		static int fields;
		static Dictionary<string, int> buttons = new Dictionary<string, int>();

		/// <summary>What the last OnGUI pass drew, in order.</summary>
		public static List<ScreenElement> Shown { get { return shown; } }
		/// <summary>The next pass clicks the n-th button (from 1) showing exactly text.</summary>
		public static void Click(string text, int n) { clickText = text; clickIndex = n; }
		/// <summary>The next pass replaces the text of the n-th text or password field (from 1).</summary>
		public static void Type(int n, string text) { typeIndex = n; typeText = text; }

		internal static void Reset() { shown = new List<ScreenElement>(); drawing = new List<ScreenElement>(); clickText = null; typeText = null; }
		internal static void BeginPass() { drawing = new List<ScreenElement>(); fields = 0; buttons.Clear(); }
		internal static void EndPass() { shown = drawing; clickText = null; typeText = null; }

		internal static void Draw(string kind, string text) { drawing.Add(new ScreenElement { Kind = kind, Text = text ?? string.Empty }); }
		internal static bool DrawButton(string text)
		{
			Draw("button", text);
			int n;
			buttons.TryGetValue(text, out n);
			buttons[text] = ++n;
			if (clickText != text || clickIndex != n) return false;
			clickText = null;
			return true;
		}
		internal static string DrawField(string text, string mask)
		{
			if (++fields == typeIndex && typeText != null) { text = typeText; typeText = null; }
			Draw("field", mask == null ? text : new string(mask[0], text.Length));
			return text;
		}

		/// <summary>
		/// The rect and style are ignored: only the kind and text are recorded, where Unity lays
		/// out and draws them.
		/// </summary>
		public static void Label(Rect r, string text) { Draw("label", text); }
		public static void Label(Rect r, string text, GUIStyle style) { Draw("label", text); }
		public static bool Button(Rect r, string text) { return DrawButton(text); }
		public static string TextField(Rect r, string text) { return DrawField(text, null); }
		public static string PasswordField(Rect r, string text, char mask) { return DrawField(text, mask.ToString()); }
		public static void DrawTexture(Rect r, Texture t) { Draw("texture", t == null ? "(none)" : t.name); }
		public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect coords) { DrawTexture(r, t); }
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float w) { return new GUILayoutOption(); }
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
		/// <summary>
		/// The position is returned unchanged, so the view never scrolls. Unity returns the
		/// position after the user's scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 pos, bool h, bool v, params GUILayoutOption[] o) { return pos; }
		public static void EndScrollView() { }
		public static void BeginHorizontal(string style, params GUILayoutOption[] o) { }
		public static void EndHorizontal() { }
		public static void Box(Texture t, params GUILayoutOption[] o) { GUI.DrawTexture(new Rect(), t); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Draw("box", text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Draw("label", text); }
		public static bool Button(string text, params GUILayoutOption[] o) { return GUI.DrawButton(text); }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed class GUIStyleState
	{
		public Color textColor;
	}

	public sealed class GUIStyle
	{
		public Font font;
		public TextAnchor alignment;
		public bool wordWrap;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			font = other.font;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			normal.textColor = other.normal.textColor;
		}
	}

	public sealed class GUISkin : Object
	{
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string style)
		{
			GUIStyle s;
			if (!styles.TryGetValue(style, out s)) styles[style] = s = new GUIStyle();
			return s;
		}
	}
}
