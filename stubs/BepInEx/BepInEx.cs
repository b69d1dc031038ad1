// Stand-in for the BepInEx mod loader (BepInEx.dll), written for this mod: the plugin attribute and base
// class, the config file and log sources, and the HarmonyX overload that the loader ships.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section;
        public string Key;
        public string Description;

        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter also raises SettingChanged and
        /// by default saves the file.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue => Value;
    }

    public class ConfigFile
    {
        private readonly string ConfigFilePath;
        private readonly Dictionary<(string, string), string> FileValues = new();
        private readonly Dictionary<(string, string), ConfigEntryBase> Entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                var text = line.Trim();
                if (text.StartsWith('[') && text.EndsWith(']'))
                {
                    section = text[1..^1];
                }
                else if (!text.StartsWith('#') && text.Contains('='))
                {
                    var pair = text.Split('=', 2);
                    FileValues[(section, pair[0].Trim())] = pair[1].Trim();
                }
            }
        }

        // The file's value for the key, else the default; the same key twice gives the same entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (Entries.TryGetValue((section, key), out var bound))
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (FileValues.TryGetValue((section, key), out var text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            Entries[(section, key)] = entry;
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, Entries.Values.GroupBy(e => e.Section).SelectMany(g => g
                .SelectMany(e => new[] { "", "# " + e.Description, e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture) })
                .Prepend("[" + g.Key + "]").Append("")));
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        /// <summary>
        /// This writes straight to the console; in BepInEx a log source passes messages to the
        /// registered listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine("[Info: " + SourceName + "] " + data);
    }
}

namespace HarmonyLib
{
    // HarmonyX's PatchAll(Type), which the loader ships and Lib.Harmony lacks.
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
