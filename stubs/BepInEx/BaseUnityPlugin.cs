// Stands in for BepInEx's BaseUnityPlugin: gives a plugin its config file <GUID>.cfg and its log source.
using BepInEx.Configuration;
using BepInEx.Logging;
using System.IO;
using System.Reflection;

namespace BepInEx {
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin() {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }
    }
}
