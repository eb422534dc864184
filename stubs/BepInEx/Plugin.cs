// Stand-in for the BepInEx 5 loader, not the loader: the plug-in attribute, the plug-in base with its
// Logger and Config, and a log source that writes each line to the console.
using System;
using System.IO;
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
        // Reads the plug-in's attribute: the log is named after it, the config file is
        // BepInEx/config/<GUID>.cfg under the working directory, as in a game folder.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) { _name = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data) { Console.WriteLine("[" + level + ":" + _name + "] " + data); }
    }
}
