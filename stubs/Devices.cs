// Stand-in for Unity (not the engine): time, input and what devices would show or play, kept as
// plain state that the host sets and tests read.
using System;
using System.Collections.Generic;
using UnityEngine.PlayerLoop;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Host.now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { None = 0, Space = 32, C = 99, E = 101 }

    // Reads what the host set: keys pressed for the next frame, axis values and held buttons.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
    }

    // Parameters are plain state; a trigger reads as a bool until reset.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        public float speed = 1f;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        float level = 1f;
        public AudioClip clip;
        public float pitch = 1f, spatialBlend;
        public bool loop;
        public bool isPlaying { get; private set; }
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public float volume { get => level; set => level = Mathf.Clamp01(value); }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots.Add(clip);
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public MainModule main { get; } = new MainModule();

        public void Play() => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public class MainModule
        {
            public float duration = 5f;
            public MinMaxCurve startLifetime = new MinMaxCurve();
        }

        public class MinMaxCurve { public float constantMax = 5f; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
        internal static void Clear() => quitting = null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Keys are kept in memory only.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> keys = new Dictionary<string, int>();
        public static void SetInt(string key, int value) => keys[key] = value;
        public static bool HasKey(string key) => keys.ContainsKey(key);
        public static void DeleteAll() => keys.Clear();
        public static void Save() { }
    }

    // Records what would be drawn, with its colour.
    public static class Gizmos
    {
        public static Color color;
        public static readonly List<(Vector3 center, float radius, Color color)> wireSpheres = new List<(Vector3, float, Color)>();
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3, Vector3, Color)>();

        public static void DrawWireSphere(Vector3 center, float radius) => wireSpheres.Add((center, radius, color));
        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));
    }
}
