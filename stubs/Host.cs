// Stand-in for the BepInEx IL2CPP loader (BepInEx, BepInEx.Configuration, BepInEx.Logging,
// BepInEx.Unity.IL2CPP) and for Il2CppInterop (Il2CppInterop.Runtime, Il2CppSystem.Collections.Generic),
// which can't be had here: only the members the plug-in uses.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    // Set by whoever hosts the plug-in
    public static class Paths
    {
        public static string ConfigPath { get; set; }
        public static string CachePath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Logging
{
    // Writes to the console, as BepInEx's console log does
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName)
        {
            source = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{source,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // A plain "key = value" file, written whenever an entry is bound or changed, so values survive a
    // restart
    public class ConfigFile
    {
        private readonly string path;
        private readonly System.Collections.Generic.Dictionary<string, string> stored = new();
        private readonly System.Collections.Generic.List<(string Key, string Description, Func<string> Value)> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#")) stored[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>
        /// Looks an entry up by its key alone and writes no section headers. BepInEx keys entries
        /// by section and key and groups them under [section] lines, so here two settings with one
        /// key in different sections share a value.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            if (stored.TryGetValue(key, out var text))
                entry.value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.RemoveAll(e => e.Key == key);
            entries.Add((key, $"[{section}] {description}", () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.SelectMany(e => new[] { "# " + e.Description, $"{e.Key} = {e.Value()}", "" }));
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        internal T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        /// <summary>
        /// Setting Value here only stores and saves, while BepInEx's ConfigEntry also raises its
        /// SettingChanged event.
        /// </summary>
        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Save();
            }
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    // The class BepInEx loads: its log and config file are named after the plug-in's attribute
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        /// <summary>
        /// Returns the managed System.Type, where Il2CppInterop returns an Il2CppSystem.Type.
        /// </summary>
        public static Type Of<T>() => typeof(T);
    }

    // Hands out the native addresses that interop objects carry
    internal static class Pointers
    {
        private static long last;

        internal static nint Next() => (nint)Interlocked.Increment(ref last);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// A plain managed list whose Pointer is only a counter, unlike Il2CppInterop's lists, which
    /// wrap a native object.
    /// </summary>
    public class List<T> : global::System.Collections.Generic.List<T>
    {
        public nint Pointer { get; } = Il2CppInterop.Runtime.Pointers.Next();
    }

    public class Dictionary<TKey, TValue> : global::System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public nint Pointer { get; } = Il2CppInterop.Runtime.Pointers.Next();
    }
}
