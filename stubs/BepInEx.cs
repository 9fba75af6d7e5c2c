// Stand-in for BepInEx 5: plug-in attribute and base class, config file, log source and
// the UnpatchSelf() of its Harmony fork, which Lib.Harmony lacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, unlike BepInEx, which keeps it as the
        /// attribute's Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", meta.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes this object, unlike BepInEx, which by default saves the
        /// new value back to the config file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<string> _lines;

        public ConfigFile(string path)
        {
            _path = path;
            _lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        // Value is "key = value" under [section], else the default; a missing key is written to the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            int end = -1;
            for (int i = 0; i < _lines.Count; i++)
            {
                string text = _lines[i].Trim();
                int eq = text.IndexOf('=');
                if (text.StartsWith("["))
                    current = text.Trim('[', ']');
                else if (current == section && eq > 0 && text.Substring(0, eq).Trim() == key)
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(text.Substring(eq + 1).Trim(), typeof(T)) };
                if (current == section)
                    end = i;
            }

            if (end < 0)
            {
                _lines.Add($"[{section}]");
                end = _lines.Count - 1;
            }
            _lines.InsertRange(end + 1, new[] { "## " + description, $"{key} = {defaultValue}", "" });
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _lines);
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_sourceName}] {data}");
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
