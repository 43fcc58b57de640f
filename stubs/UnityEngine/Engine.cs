// Stand-in for the rest of UnityEngine's CoreModule that Direct Connect uses: the player loop and Time, the legacy
// Input, Application.systemLanguage, Canvas, CanvasGroup, Vector3 and Mathf. See README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Runs frames: each call advances the clock, then calls Update, then LateUpdate, then destroys what was destroyed.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<Object> PendingDestroy = new();

        public static void RunFrame(float deltaTime)
        {
            Time.unscaledTime += deltaTime;
            MonoBehaviour[] behaviours = GameObject.All.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(b => b.enabled).ToArray();
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in behaviours.Where(b => b != null))
                {
                    Send(behaviour, message);
                }
            }

            foreach (Object obj in PendingDestroy.ToArray())
            {
                Object.DestroyImmediate(obj);
            }

            PendingDestroy.Clear();
            Input.Pressed.Clear();
        }

        /// <summary>Calls a behaviour's message method, such as Update, as Unity does; an exception is logged, not thrown.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType!)
            {
                MethodInfo? method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }

                try
                {
                    method.Invoke(behaviour, null);
                }
                catch (TargetInvocationException exception)
                {
                    Console.WriteLine($"[Error  : Unity] {exception.InnerException}");
                }

                return;
            }
        }
    }

    /// <summary>The frame clock.</summary>
    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Insert = 277,
        F5 = 286,
        F6 = 287,
    }

    /// <summary>The legacy Input Manager; a key pressed by the host is down for the next frame only.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new();

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        public static void Press(KeyCode key) => Pressed.Add(key);
    }

    public enum SystemLanguage
    {
        Chinese,
        Czech,
        English,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        Russian,
        Spanish,
        Turkish,
        Ukrainian,
        ChineseSimplified,
        ChineseTraditional,
    }

    /// <summary>The running application.</summary>
    public static class Application
    {
        /// <summary>The language of the machine's culture (LANG); English when SystemLanguage has no member for it.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string culture = CultureInfo.CurrentUICulture.EnglishName;
                string name = culture.Contains("Traditional") ? "ChineseTraditional"
                    : culture.Contains("Simplified") ? "ChineseSimplified"
                    : culture.Split(' ')[0];
                return Enum.TryParse(name, out SystemLanguage language) ? language : SystemLanguage.English;
            }
        }
    }

    /// <summary>A UI canvas.</summary>
    public sealed class Canvas : Behaviour
    {
        /// <summary>Layout in the stand-in is always up to date, so there is nothing to rebuild.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>Fades and locks a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }
}
