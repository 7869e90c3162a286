// Stand-in for BepInEx: BaseUnityPlugin, the plug-in attributes, PluginInfo and Paths.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            Flags = flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }

        public string ProcessName { get; }
    }

    public class PluginInfo
    {
        /// <summary>
        /// This PluginInfo holds only Instance; BepInEx's PluginInfo also carries the plug-in's
        /// metadata, dependencies and location.
        /// </summary>
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>
        /// In this stub the path can be set and starts under the working directory. In BepInEx it
        /// comes from the game's BepInEx folder and has no public setter.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Runs inside AddComponent, before Awake: Logger and Config are ready for it.
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>(false);
            if (meta == null)
                throw new InvalidOperationException("Can't create an instance of " + GetType().FullName + " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");
            if (!Chainloader.PluginInfos.TryGetValue(meta.GUID, out PluginInfo info))
                info = new PluginInfo();
            if (info.Instance == null) info.Instance = this;
            Logger = Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
