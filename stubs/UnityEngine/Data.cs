// Part of the stand-in for the Unity engine: serialisation rules, JsonUtility, PlayerPrefs, Application, Debug, devices, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    // Which fields Unity serialises, shared by Instantiate and JsonUtility.
    internal static class Serial
    {
        public static bool Serialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serialisable(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serialisable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.Assembly == typeof(object).Assembly)
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine";
        }

        public static List<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serialisable(f.FieldType)));
            return list;
        }

        public static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // Copies serialised fields; Objects found in map are replaced by their copies, others are shared.
        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType)
                return v;
            if (v is Object o)
                return map != null && map.TryGetValue(o, out Object c) ? c : o;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    r.SetValue(Copy(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l)
            {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in l)
                    r.Add(Copy(x, map));
                return r;
            }
            object n = New(v.GetType());
            CopyFields(v, n, map);
            return n;
        }
    }

    public static class JsonUtility
    {
        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) => Serial.Fields(t).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                JsonObjectContract c = base.CreateObjectContract(t);
                c.DefaultCreator = () => Serial.New(t);
                c.DefaultCreatorNonPublic = false;
                return c;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        /// <summary>
        /// Prefs live in a JSON file under persistentDataPath, unlike Unity, which keeps them in a
        /// per-platform store.
        /// </summary>
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    values = System.IO.File.Exists(File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, object>();
                return values;
            }
        }

        internal static void Reload() => values = null;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetString(string key, string value) => Values[key] = value;

        public static void SetInt(string key, int value) => Values[key] = (long)value;

        public static void DeleteKey(string key) => Values.Remove(key);

        // As in Unity, changes reach the file on Save.
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values));
    }

    public static class Application
    {
        static string path;

        // HOST: a host may set it; PlayerPrefs then read and write their file there.
        public static string persistentDataPath
        {
            get
            {
                path ??= Path.Combine(Environment.CurrentDirectory, "save");
                Directory.CreateDirectory(path);
                return path;
            }
            set
            {
                path = value;
                PlayerPrefs.Reload();
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>
        /// Always the identity rotation here, unlike a real device's gyroscope attitude.
        /// </summary>
        public Quaternion attitude => Quaternion.identity;
    }

    public static class Input
    {
        public static Gyroscope gyro { get; } = new Gyroscope();
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reads the named input axis.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the actual screen size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>
        /// Only the built-in layer names are known here, so a project-defined layer gives -1, where
        /// Unity would return its number.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(builtIn, layerName);
    }
}
