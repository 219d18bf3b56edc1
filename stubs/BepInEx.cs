// Stand-in for the BepInEx 6 IL2CPP loader: the plug-in's base and metadata, the config folder, the
// config file in the loader's .cfg text, and the log that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) => Name = name;
        public string Name { get; }
    }

    public static class Paths
    {
        /// Set by the host: the folder the plug-ins' settings go in.
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    /// The loader's interpolated Info message. src/ imports this namespace, but its log calls take
    /// plain strings here, so nothing in it is used.
    public ref struct BepInExInfoLogInterpolatedStringHandler { }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin() => Log = Logger.CreateLogSource(((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).Name);

        public ManualLogSource Log { get; }

        public abstract void Load();

        /// The component on a game object of the loader's own, kept for good.
        public T AddComponent<T>() where T : Il2CppObjectBase => (T)(object)new GameObject("BepInEx_Manager").AddComponent(typeof(T));
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string _name;
        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_name}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string name) => new(name);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> _entries = new();
        readonly Dictionary<(string, string), string> _read = new();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// The entry, with the value the file holds for it, else the default; the file is saved with it.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (_read.TryGetValue((section, key), out var text)) entry.Parse(text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            _read.Clear();
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && eq > 0) _read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
            foreach (var e in _entries)
                if (_read.TryGetValue((e.Section, e.Key), out var text)) e.Parse(text);
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                sb.Append($"[{section.Key}]\n\n");
                foreach (var e in section)
                    sb.Append($"## {e.Description}\n# Setting type: {e.Type.Name}\n# Default value: {e.DefaultText}\n{e.Key} = {e.Text}\n\n");
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description) { Section = section; Key = key; Description = description; }
        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract Type Type { get; }
        internal abstract string Text { get; }
        internal abstract string DefaultText { get; }
        internal abstract void Parse(string text);

        protected static string Write(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly T _default;
        internal ConfigEntry(string section, string key, T defaultValue, string description) : base(section, key, description) => Value = _default = defaultValue;

        public T Value { get; private set; }
        internal override Type Type => typeof(T);
        internal override string Text => Write(Value);
        internal override string DefaultText => Write(_default);

        /// A value that doesn't convert leaves the entry as it was, as the loader does.
        internal override void Parse(string text)
        {
            try { Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
        }
    }
}
