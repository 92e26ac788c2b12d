// Stand-in for BepInEx's plug-in base: BaseUnityPlugin, the plug-in attributes, PluginInfo and Paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; }
        public IEnumerable<BepInDependency> Dependencies { get; }
        public string Location { get; }
        public BaseUnityPlugin Instance { get; internal set; }
        internal Type Type;

        internal PluginInfo(Type type, string location)
        {
            Type = type;
            Metadata = type.GetCustomAttribute<BepInPlugin>();
            Dependencies = type.GetCustomAttributes<BepInDependency>().ToList();
            Location = location;
        }

        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public static class Paths
    {
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath { get; private set; }
        public static string PluginPath { get; private set; }
        public static string ConfigPath { get; private set; }

        internal static void SetGameRoot(string gameRoot)
        {
            GameRootPath = Path.GetFullPath(gameRoot);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        // Unity runs Awake inside AddComponent, so everything is set up here, from the info the
        // Chainloader is loading.
        protected BaseUnityPlugin()
        {
            // Info comes only from Chainloader.Loading, so a plug-in component added outside
            // Chainloader.Start finds null here and throws. BepInEx's own constructor instead
            // looks the PluginInfo up by the plug-in's GUID and builds one if none is found.
            Info = Chainloader.Loading;
            Info.Instance = this;
            Logger = BepInEx.Logging.Logger.CreateLogSource(Info.Metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), Info.Metadata);
        }
    }
}
