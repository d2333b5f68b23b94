// Stand-in for the BepInEx loader: the plug-in attribute, its base class, settings read from a
// plain `key = value` file, and a log that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Settings kept in a file of [Section] headers, # comments and `key = value` lines. A value in the
    /// file wins over the default; the file is written anew with every setting bound so far.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> _bound
            = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_read.TryGetValue(section + "." + key, out var text)) entry.Value = (T)Parse(typeof(T), text);
            _bound.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        private static object Parse(Type type, string text)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(KeyboardShortcut)) return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true));
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var lines = new List<string>();
            foreach (var group in _bound.GroupBy(b => b.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var b in group)
                {
                    lines.Add("");
                    lines.Add("# " + b.Description);
                    // Each setting gets only its description line; BepInEx also writes comment
                    // lines giving the setting's type and default value.
                    lines.Add(b.Key + " = " + Convert.ToString(b.Value(), CultureInfo.InvariantCulture));
                }
                lines.Add("");
            }
            File.WriteAllLines(_path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter also raises SettingChanged and,
        /// by default, saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;

        public KeyCode MainKey { get; }

        /// <summary>
        /// Only the main key is checked; the real KeyboardShortcut also holds modifier keys and
        /// checks them.
        /// </summary>
        public bool IsDown() => Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) => _source = sourceName;

        public void LogDebug(object data) => Console.WriteLine($"[Debug  :{_source}] {data}");
    }
}
