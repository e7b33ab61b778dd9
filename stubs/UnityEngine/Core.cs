// Stand-in for Unity's core services: Time, Debug, Application, JsonUtility, inspector attributes,
// Animator, Canvas, Material, Sprite, Texture2D and Gizmos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "StandIn");
        public static void Quit() => StandIn.QuitRequested = true;
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>Writes public and [SerializeField] fields, as Unity's serializer does.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint) =>
            Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => (T)Read(typeof(T), JsonNode.Parse(json));

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                        yield return f;
        }

        static JsonNode Write(object v)
        {
            switch (v)
            {
                case null: return null;
                // Object references are written as null and read back as null; Unity's JsonUtility
                // writes them as an instanceID.
                case Object _: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case int i: return JsonValue.Create(i);
                case long l: return JsonValue.Create(l);
                case Enum e: return JsonValue.Create(Convert.ToInt32(e));
                case IList list: return new JsonArray(list.Cast<object>().Select(Write).ToArray());
            }
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            // Nested objects are written even when their class lacks the Serializable attribute,
            // which Unity's JsonUtility requires.
            var o = new JsonObject();
            foreach (var f in Fields(v.GetType())) o[f.Name] = Write(f.GetValue(v));
            return o;
        }

        static object Read(Type t, JsonNode n)
        {
            if (n == null || typeof(Object).IsAssignableFrom(t)) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, n.GetValue<int>());
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t);
            if (t.IsArray)
            {
                var items = n.AsArray().Select(x => Read(t.GetElementType(), x)).ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                Array.Copy(items, arr, items.Length);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in n.AsArray()) list.Add(Read(t.GetGenericArguments()[0], x));
                return list;
            }
            object obj = Activator.CreateInstance(t, true);
            var o = n.AsObject();
            foreach (var f in Fields(t))
                if (o.TryGetPropertyValue(f.Name, out var value)) f.SetValue(obj, Read(f.FieldType, value));
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        /// <summary>
        /// Always 1 here; Unity returns the speed of the playing state.
        /// </summary>
        public float speed => 1f;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        /// <summary>The state last cross-faded to.</summary>
        public string currentState { get; private set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        /// <summary>
        /// The state changes at once and the duration is ignored, where Unity blends over that
        /// time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => currentState = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = currentState };
    }

    public class Canvas : Behaviour { }

    public class Material : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture) => new Sprite { texture = texture, name = texture?.name };
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) => StandIn.GizmoLines.Add((from, to));
    }
}
