// Stand-in for BepInEx.Bootstrap.Chainloader: finds the plug-ins, orders them and creates them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private const string UnboundGuid = "com.willis.rounds.unbound";

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Load(IEnumerable<Assembly> assemblies)
        {
            ManualLogSource log = Logging.Logger.Internal;
            var found = new Dictionary<string, (Type type, BepInPlugin meta, BepInDependency[] deps)>();
            foreach (Assembly assembly in assemblies)
                foreach (Type t in assembly.GetTypes())
                {
                    // This stub never checks BepInProcess; BepInEx skips a plug-in whose process
                    // list leaves out the running game.
                    if (t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t)) continue;
                    BepInPlugin meta = t.GetCustomAttribute<BepInPlugin>(false);
                    if (meta == null) continue;
                    if (found.ContainsKey(meta.GUID) || PluginInfos.ContainsKey(meta.GUID))
                    {
                        log.LogWarning("Skipping [" + meta.Name + " " + meta.Version + "] because a plug-in with its GUID is already there");
                        continue;
                    }
                    found[meta.GUID] = (t, meta, t.GetCustomAttributes<BepInDependency>(false).ToArray());
                }

            // UnboundLib first, then the rest by GUID, each after the dependencies that are there.
            var order = new List<string>();
            var seen = new HashSet<string>();
            void Visit(string guid)
            {
                if (!seen.Add(guid)) return;
                foreach (BepInDependency d in found[guid].deps)
                    if (found.ContainsKey(d.DependencyGUID)) Visit(d.DependencyGUID);
                order.Add(guid);
            }
            // Loading UnboundLib ahead of the rest is this stub's own rule; BepInEx's chainloader
            // gives no GUID that priority.
            if (found.ContainsKey(UnboundGuid)) Visit(UnboundGuid);
            foreach (string guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal).ToList()) Visit(guid);

            foreach (string guid in order)
            {
                var (type, meta, deps) = found[guid];
                string missing = string.Join(", ", deps
                    .Where(d => (d.Flags & BepInDependency.DependencyFlags.SoftDependency) == 0 && !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID));
                if (missing.Length > 0)
                {
                    log.LogWarning("Could not load [" + meta.Name + " " + meta.Version + "] because it has missing dependencies: " + missing);
                    continue;
                }
                var info = new PluginInfo();
                PluginInfos[guid] = info;
                log.LogInfo("Loading [" + meta.Name + " " + meta.Version + "]");
                try
                {
                    // Here each plug-in gets its own GameObject, while BepInEx adds every plug-in
                    // as a component of one shared manager object.
                    var go = new GameObject(meta.Name);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    info.Instance = (BaseUnityPlugin)go.AddComponent(type);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(guid);
                    log.LogError("Error loading [" + meta.Name + " " + meta.Version + "] : " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
                }
            }
        }
    }
}
