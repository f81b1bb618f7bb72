// Part of the stand-in for the Unity engine: Debug, Mathf, Time, Application, PlayerPrefs, JsonUtility, assets, attributes, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        private static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Abs(int value) => Math.Abs(value);
        public static int RoundToInt(float f) => (int)Math.Round(f);   // halves to even, as Unity
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    }

    public static class Time
    {
        /// <summary>Real seconds since the previous frame, times timeScale.</summary>
        public static float deltaTime { get; private set; }
        /// <summary>Sum of deltaTime since Engine.Start.</summary>
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Reset() { deltaTime = 0; time = 0; timeScale = 1f; }
        internal static void Advance(float realSeconds) { deltaTime = realSeconds * timeScale; time += deltaTime; }
    }

    public static class Application
    {
        private static string dataPath;

        /// <summary>The folder named by QUIZ_DATA_PATH (default: quiz-duel in the temp folder).</summary>
        public static string persistentDataPath { get { if (dataPath == null) ReadDataPath(); return dataPath; } }

        internal static void ReadDataPath()
        {
            string path = Environment.GetEnvironmentVariable("QUIZ_DATA_PATH");
            dataPath = string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "quiz-duel") : path;
            Directory.CreateDirectory(dataPath);
        }

        /// <summary>Nothing is opened: the address is printed on standard output.</summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL " + url);
    }

    /// <summary>Strings kept in PlayerPrefs.json under Application.persistentDataPath; Save writes the file.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static readonly object gate = new object();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Forget() { lock (gate) values = null; }

        private static Dictionary<string, string> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            try
            {
                if (File.Exists(FilePath))
                    values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? values;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be read: " + e.Message); }
            return values;
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate) return Values().TryGetValue(key, out var v) ? v : defaultValue;
        }
        public static void SetString(string key, string value) { lock (gate) Values()[key] = value ?? ""; }
        public static void Save()
        {
            lock (gate) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values(), Formatting.Indented));
        }
    }

    /// <summary>Hands on to Newtonsoft.Json with Unity's rules: fields only, missing keys and nulls keep the initial value.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// Newtonsoft accepts here some input that Unity's JsonUtility rejects, such as a top-level
        /// JSON array.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings);

        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Prefabs.IsSerializedField(f))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    /// <summary>
    /// This Color holds no channels, unlike Unity's, which has float r, g, b and a fields.
    /// </summary>
    [Serializable]
    public struct Color
    {
    }

    /// <summary>Art is a blank placeholder; a sprite is just a named object.</summary>
    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>The bytes last given to LoadImage (nothing is decoded).</summary>
        public byte[] data;

        /// <summary>
        /// Width and height are ignored and no pixels are made, unlike Unity, which creates a
        /// texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }

        /// <summary>
        /// Any non-empty bytes give true, even bytes that are not an image, whereas Unity returns
        /// false when the data cannot be decoded as PNG or JPG.
        /// </summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            return bytes != null && bytes.Length > 0;
        }
    }

    /// <summary>Plays nothing; records the triggers it was given, in order.</summary>
    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Returned by StartCoroutine; yield it to wait until that coroutine has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Other }
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Wait wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitingOn;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal Coroutine() { }
    }
}
