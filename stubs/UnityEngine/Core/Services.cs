// Stand-in for the engine's static services: Time, Application, Debug, Screen, Cursor, Input, Random, PlayerPrefs and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static partial class Time
{
    internal static double t, ut, rt;
    public static float time => (float)t;
    public static float deltaTime => EngineLoop.FrameDeltaTime * timeScale;
    public static float unscaledTime => (float)ut;
    public static float unscaledDeltaTime => EngineLoop.FrameDeltaTime;
    public static float realtimeSinceStartup => (float)rt;
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
}

public static partial class Application
{
    public static event Action quitting;
    public static string version { get; set; } = "0.1.0";
    public static string unityVersion { get; set; } = "2022.3.0f1";
    /// <summary>
    /// Always true in this stub, unlike Unity, which gives false in edit mode.
    /// </summary>
    public static bool isPlaying => true;
    public static bool runInBackground { get; set; }
    public static int targetFrameRate { get; set; } = -1;

    public static void Quit()
    {
        if (EngineLoop.QuitRequested) return;
        EngineLoop.QuitRequested = true;
        quitting?.Invoke();
    }

    internal static void ClearHandlers() => quitting = null;
}

public static partial class Debug
{
    /// <summary>
    /// Writes to the console here, while Unity writes to its own log.
    /// </summary>
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
}

public static partial class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public enum CursorLockMode { None, Locked, Confined }

public static partial class Cursor
{
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;
}

public enum KeyCode
{
    None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2
}

public static partial class Input
{
    public static bool GetKeyDown(KeyCode key) => EngineLoop.keysDown.Contains(key);
    /// <summary>
    /// Held keys count only on the frame they are pressed, since this stub reads the same set as
    /// GetKeyDown, unlike Unity.
    /// </summary>
    public static bool GetKey(KeyCode key) => EngineLoop.keysDown.Contains(key);
    public static bool GetKeyUp(KeyCode key) => EngineLoop.keysUp.Contains(key);
    /// <summary>
    /// Always zero here, unlike Unity, which tracks the pointer.
    /// </summary>
    public static Vector3 mousePosition => Vector3.zero;
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
}

public static partial class Random
{
    /// <summary>
    /// Seeded with 0, so each run repeats the same sequence, unlike Unity, which seeds at startup.
    /// </summary>
    static System.Random rng = new(0);
    public static void InitState(int seed) => rng = new System.Random(seed);
    public static float value => (float)rng.NextDouble();
    public static float Range(float min, float max) => min + (max - min) * value;
    public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
    public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }
    public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
}

public static partial class PlayerPrefs
{
    static readonly Dictionary<string, object> values = new();
    static T Get<T>(string key, T fallback) => values.TryGetValue(key, out var v) && v is T t ? t : fallback;
    public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public static void SetInt(string key, int value) => values[key] = value;
    public static void SetFloat(string key, float value) => values[key] = value;
    public static void SetString(string key, string value) => values[key] = value;
    public static bool HasKey(string key) => values.ContainsKey(key);
    public static void DeleteKey(string key) => values.Remove(key);
    public static void DeleteAll() => values.Clear();
    /// <summary>
    /// Does nothing: values live only in memory, whereas Unity writes them to disk.
    /// </summary>
    public static void Save() { }
}

public static partial class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live(true).OfType<T>().ToArray();
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live(true).Where(type.IsInstanceOfType).ToArray();
    public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
    public static Object Load(string path) => Load(path, typeof(Object));
    /// <summary>
    /// Finds a loaded object by the last path segment rather than loading from a Resources folder
    /// as Unity does.
    /// </summary>
    public static Object Load(string path, Type type) => FindObjectsOfTypeAll(type).FirstOrDefault(o => o.name == path.Split('/').Last());
    /// <summary>
    /// The path is ignored here.
    /// </summary>
    public static T[] LoadAll<T>(string path) where T : Object => FindObjectsOfTypeAll<T>();
    public static Object[] LoadAll(string path, Type type) => FindObjectsOfTypeAll(type);
}
