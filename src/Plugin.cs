/*
 * Starts the mod from Awake in a fixed order: logging, then settings binding, migration of old
 * keys, crop installation and Harmony patching, and last it clears the startup flag. Bind has to
 * come before ConfigMigration.Run and the installer, because both read the ModSettings entries
 * that Bind creates. Update does nothing but drive the config reloader's Tick. OnDestroy undoes
 * the same steps in reverse: it disposes the watcher, uninstalls the installer and removes the
 * patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using KydlCore.Common;
using RidingCrop.Bootstrap;
using RidingCrop.Configuration;
using RidingCrop.Core;
using System.IO;
using System.Reflection;

namespace RidingCrop {
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.velvemex.KydlCore", "1.2.1")]
    public class Plugin : BaseUnityPlugin {
        public const string ModGuid = "com.velvemex.RidingCrop";
        public const string ModName = "RidingCrop";
        public const string ModVersion = "2.0.3";
        private Harmony _harmony;
        private ConfigReloader _cfgWatcher;
        private ModInstaller _installer;

        /// <summary>
        /// Stays true for all of Awake and is cleared only on its last line, after install and
        /// patching have been attempted, even if either reported a problem.
        /// </summary>
        internal static bool InStartup { get; private set; } = true;

        private void Awake() {
            ModLog.Init(Logger, ModName, () => ModSettings.DebugOn);
            ModLog.Info($"{ModName} {ModVersion} loaded (dll built {File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location):yyyy-MM-dd HH:mm:ss})");
            // Must run before ConfigMigration.Run, which writes into EnableMod and DebugLog and
            // would hit null entries if an old orphaned key were present.
            ModSettings.Bind(Config);
            ModSync.ShareAdminOnly(Config);
            RuleLog.Sink = ModLog.Verbose;
            RuleLog.DebugOn = () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value;
            // Runs before the SettingChanged handler below is attached, so values that the
            // migration carries over do not set off an installer Refresh.
            ConfigMigration.Run(Config);
            _cfgWatcher = new ConfigReloader(Config);
            _installer = new ModInstaller(Config);
            // A false result is only logged; startup goes on and still applies the patches.
            bool installed = _installer.Install();
            // From here on, every setting change calls Refresh, including the debug switch. The
            // null check covers changes that arrive after OnDestroy has cleared the installer.
            Config.SettingChanged += (s, e) => { if (_installer != null) _installer.Refresh(); };
            ModLog.Verbose($"Plugin: ModInstaller {(installed ? "installed" : "reported a problem")}");
            _harmony = new Harmony(ModGuid);
            bool patched = PatchInstaller.Apply(_harmony, Assembly.GetExecutingAssembly());
            ModLog.Info($"{ModName} ready{(patched ? "" : " (patching failed, see the log)")}");
            InStartup = false;
        }

        private void Update() {
            if (RuleLog.IsOn()) ModLog.Every("Plugin.Update", 2.0, $"Plugin.Update: tick - cfgWatcher={_cfgWatcher != null}, installer={_installer != null}, inStartup={InStartup}");
            if (_cfgWatcher != null) _cfgWatcher.Tick();
        }

        private void OnDestroy() {
            if (_cfgWatcher != null) { _cfgWatcher.Dispose(); _cfgWatcher = null; }
            if (_installer != null) { _installer.Uninstall(); _installer = null; }
            // _harmony is not cleared, so the line below reports harmony=True after teardown,
            // while installer and cfgWatcher report False.
            if (_harmony != null) _harmony.UnpatchSelf();
            ModLog.Verbose($"Plugin: destroyed (patches removed) - harmony={_harmony != null}, installer={_installer != null}, cfgWatcher={_cfgWatcher != null}");
        }
    }
}
