// Stand-in for the BepInEx loader: plug-in base class, console log, config file and chainloader.
using BepInEx.Configuration;
using BepInEx.Logging;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID = GUID, Name = Name, Version = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile($"BepInEx/config/{info.GUID}.cfg");
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here neither saves the file nor raises a change event, unlike BepInEx's
        /// ConfigEntry.
        /// </summary>
        public T Value;
    }

    public class ConfigFile(string path)
    {
        Dictionary<string, object> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            string id = $"[{section}]{key}";
            if (!entries.TryGetValue(id, out var entry))
            {
                var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : [];
                int start = lines.IndexOf($"[{section}]");
                var line = lines.Skip(start + 1).TakeWhile(l => start >= 0 && !l.StartsWith('[')).FirstOrDefault(l => l.StartsWith(key + " ="));
                if (line is null)
                {
                    line = $"{key} = {(defaultValue is bool ? $"{defaultValue}".ToLower() : defaultValue)}";
                    lines.InsertRange(start + 1, start < 0 ? [$"[{section}]", line] : [line]);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllLines(path, lines);
                }
                entries[id] = entry = new ConfigEntry<T> { Value = (T)Convert.ChangeType(line.Split('=')[1].Trim(), typeof(T)) };
            }
            return (ConfigEntry<T>)entry;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject = new("BepInEx_Manager");

        /// <summary>
        /// Loads only the one given assembly, with no dependency sorting, unlike BepInEx, which
        /// scans its plugins folder.
        /// </summary>
        public static List<BaseUnityPlugin> Load(string assemblyPath) => Assembly.LoadFrom(assemblyPath).GetTypes()
            .Where(t => t.IsDefined(typeof(BepInPlugin))).Select(t => (BaseUnityPlugin)ManagerObject.AddComponent(t)).ToList();
    }
}
