// Stand-in for BepInEx's Chainloader: loads the plug-ins of BepInEx/plugins in dependency order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        // The plug-in being created right now; its BaseUnityPlugin constructor picks it up.
        internal static PluginInfo Loading;

        private static readonly ManualLogSource log = Logger.CreateLogSource("BepInEx");
        private static readonly ManualLogSource unityLog = Logger.CreateLogSource("Unity Log");

        public static void Initialize(string gameRoot)
        {
            Paths.SetGameRoot(gameRoot);
            Directory.CreateDirectory(Paths.PluginPath);
            Directory.CreateDirectory(Paths.ConfigPath);
            Logger.LogFilePath = Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
            File.WriteAllText(Logger.LogFilePath, "");
            PluginInfos.Clear();
            ManagerObject = null;
            Application.logMessageReceived -= OnUnityLog;
            Application.logMessageReceived += OnUnityLog;
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveFromPlugins;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPlugins;
            log.LogMessage("BepInEx (stand-in) - " + Paths.GameRootPath);
        }

        public static void Start()
        {
            log.LogMessage("Chainloader started");
            var found = new List<PluginInfo>();
            var files = Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
                foreach (var info in PluginTypes(file).Select(t => new PluginInfo(t, file)))
                {
                    // A repeated GUID keeps the first plug-in found in ordinal path order,
                    // whatever its version. BepInEx instead keeps the highest version and skips
                    // the others.
                    if (found.Any(p => p.Metadata.GUID == info.Metadata.GUID))
                        log.LogWarning($"Skipping [{info}] because a plugin with GUID {info.Metadata.GUID} was already found");
                    else
                        found.Add(info);
                }
            log.LogInfo($"{found.Count} plugins to load");

            // Drop plug-ins whose hard dependencies are missing, until nothing more drops.
            var byGuid = found.ToDictionary(p => p.Metadata.GUID);
            for (bool dropped = true; dropped;)
            {
                dropped = false;
                foreach (var p in byGuid.Values.ToList())
                {
                    var missing = p.Dependencies.Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0
                        && !byGuid.ContainsKey(d.DependencyGUID)).Select(d => d.DependencyGUID).ToList();
                    if (missing.Count == 0) continue;
                    log.LogError($"Could not load [{p}] because it has missing dependencies: {string.Join(", ", missing)}");
                    byGuid.Remove(p.Metadata.GUID);
                    dropped = true;
                }
            }

            // Each plug-in comes after everything it depends on (hard or soft) that is present.
            var order = new List<PluginInfo>();
            var seen = new HashSet<string>();
            void Visit(PluginInfo p)
            {
                if (!seen.Add(p.Metadata.GUID)) return;
                foreach (var d in p.Dependencies)
                    if (byGuid.TryGetValue(d.DependencyGUID, out var dep)) Visit(dep);
                order.Add(p);
            }
            foreach (var p in found.Where(p => byGuid.ContainsKey(p.Metadata.GUID))) Visit(p);

            foreach (var p in order) PluginInfos[p.Metadata.GUID] = p;
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            foreach (var p in order)
            {
                // Unity's AddComponent logs what the plug-in's constructor or Awake throws (see OnUnityLog).
                log.LogInfo($"Loading [{p}]");
                Loading = p;
                ManagerObject.AddComponent(p.Type);
                Loading = null;
            }
            log.LogMessage("Chainloader startup complete");
        }

        // Unity's own log (e.g. an exception thrown in a plug-in's Awake) goes to the BepInEx log.
        private static void OnUnityLog(string text, string stack, LogType type)
        {
            // Every Unity message is logged here as an error, whatever its LogType. BepInEx's
            // Unity log source keeps each message's own level, such as info or warning.
            unityLog.LogError(stack.Length > 0 ? text + "\n" + stack : text);
        }

        // A plug-in's references (e.g. R2API for Cinderwake) are found anywhere under the plugins folder.
        private static Assembly ResolveFromPlugins(object sender, ResolveEventArgs args)
        {
            var file = new AssemblyName(args.Name).Name + ".dll";
            var path = Directory.Exists(Paths.PluginPath)
                ? Directory.GetFiles(Paths.PluginPath, file, SearchOption.AllDirectories).FirstOrDefault() : null;
            return path != null ? Assembly.LoadFrom(path) : null;
        }

        private static IEnumerable<Type> PluginTypes(string file)
        {
            Type[] types;
            try
            {
                var name = AssemblyName.GetAssemblyName(file).Name;
                var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                    ?? Assembly.LoadFrom(file);
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            }
            catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
            {
                return Array.Empty<Type>();
            }
            return types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && HasPluginAttribute(t, file));
        }

        private static bool HasPluginAttribute(Type type, string file)
        {
            try { return type.GetCustomAttribute<BepInPlugin>() != null; }
            catch (FileNotFoundException e)
            {
                log.LogError($"Could not load {type.FullName} from {file}: it needs {new AssemblyName(e.FileName).Name}, which is not installed");
                return false;
            }
        }
    }
}
