// Stand-in for the engine's immediate-mode GUI: draws nothing; buttons, toggles and toolbars answer the host's clicks, text fields its typing.
using System;

namespace UnityEngine;

public partial class GUIStyle
{
    public int fontSize;
    public bool wordWrap;
    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { fontSize = other.fontSize; wordWrap = other.wordWrap; }
}

public partial class GUISkin
{
    public GUIStyle box = new(), button = new(), label = new(), toggle = new(), textField = new(), window = new();
}

public partial class GUIContent
{
    public string text;
    public GUIContent() { }
    public GUIContent(string text) { this.text = text; }
}

public sealed partial class GUILayoutOption { }

public static partial class GUI
{
    public static Matrix4x4 matrix = Matrix4x4.identity;
    public static GUISkin skin = new();
    public static Color color = Color.white;
    public static bool enabled = true;

    /// <summary>
    /// The Rect is ignored and clicks are taken even while GUI.enabled is false; Unity ignores
    /// input to disabled controls.
    /// </summary>
    public static bool Button(Rect position, string text) => EngineLoop.TakeClick(text);
    public static bool Toggle(Rect position, bool value, string text) => EngineLoop.TakeClick(text) ? !value : value;
    public static void Label(Rect position, string text) { }
    public static void Box(Rect position, string text) { }
    /// <summary>
    /// Typed text replaces the whole field instead of editing it at a caret as in Unity.
    /// </summary>
    public static string TextField(Rect position, string text) => EngineLoop.typed ?? text;
}

public static partial class GUILayout
{
    public static GUILayoutOption Height(float height) => new();
    public static GUILayoutOption Width(float width) => new();
    public static void BeginArea(Rect screenRect) { }
    public static void BeginArea(Rect screenRect, GUIStyle style) { }
    public static void EndArea() { }
    public static void Label(string text, params GUILayoutOption[] options) { }
    public static bool Button(string text, params GUILayoutOption[] options) => EngineLoop.TakeClick(text);
    public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => EngineLoop.TakeClick(text) ? !value : value;
    public static string TextField(string text, params GUILayoutOption[] options) => EngineLoop.typed ?? text;
    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
    public static void EndScrollView() { }

    public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
    {
        for (int i = 0; i < texts.Length; i++) if (EngineLoop.TakeClick(texts[i])) return i;
        return selected;
    }
}
