/*
 * Brings the mod up in a fixed order: the log first, then the settings, then a one-time import of
 * 1.x keys, then the config watcher, the installer and the Harmony patches. Settings live in
 * static ConfigEntry fields on ModSettings, and any code reads them through computed switches that
 * gate each child on the master switch. Awake runs the startup, Update polls the watcher once per
 * frame, and OnDestroy takes things down so that no callback reaches a part already removed.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using KydlCore.Common;
using RidingCrop.Bootstrap;
using RidingCrop.Configuration;
using UnityEngine;

namespace RidingCrop.Legacy
{
    /// <summary>
    /// Jotunn's network check with Patch strictness makes clients and server refuse to join unless
    /// each has this mod at the same version down to the patch number.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    // The library dependency carries a minimum version, so BepInEx rejects
    // this mod up front when an older library build is installed.
    [BepInDependency("com.velvemex.KydlCore", "1.0.0")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also serves as the Harmony id, so UnpatchSelf in OnDestroy removes only the
        /// patches made under this id.
        /// </summary>
        public const string ModGuid = "com.velvemex.RidingCrop";
        public const string ModName = "RidingCrop";
        public const string ModVersion = "2.0.0";

        /// <summary>
        /// True until Awake has finished.
        /// </summary>
        internal static bool InStartup { get; private set; } = true;

        private Harmony _harmony;
        private ConfigReloader _cfgWatcher;
        private ModInstaller _installer;

        private void Awake()
        {
            // The debug check is passed as a delegate, so DebugOn is read on every log call;
            // before Bind it is false because DebugLog is still null.
            ModLog.Init(Logger, ModName, () => ModSettings.DebugOn);
            ModLog.Info($"{ModName} {ModVersion} loaded (dll built " +
                File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss") + ")");

            // Bind must run before the migration, because Import writes into the ModSettings
            // entries, which are null until bound.
            ModSettings.Bind(Config);
            ConfigMigration.Run(Config);

            _cfgWatcher = new ConfigReloader(Config);

            _installer = new ModInstaller(Config);
            // The result is only logged below; startup goes on to patching whether or not the
            // install succeeded.
            bool installed = _installer.Install();

            // Any change to a setting lets the installer refresh at runtime.
            Config.SettingChanged += (s, e) => { if (_installer != null) _installer.Refresh(); };

            ModLog.Verbose("Plugin: ModInstaller " + (installed ? "installed" : "reported a problem"));

            _harmony = new Harmony(ModGuid);
            bool patched = PatchInstaller.Apply(_harmony, Assembly.GetExecutingAssembly());
            ModLog.Info(ModName + " ready" + (patched ? string.Empty : " (patching failed, see the log)"));

            // Set last, so InStartup stays true through install and patching; if Awake throws
            // before this line it stays true.
            InStartup = false;
        }

        private void Update()
        {
            if (_cfgWatcher != null) _cfgWatcher.Tick();
        }

        private void OnDestroy()
        {
            // The watcher goes first so that no reload starts during uninstall, and _installer is
            // nulled so the SettingChanged handler skips Refresh from then on.
            if (_cfgWatcher != null) { _cfgWatcher.Dispose(); _cfgWatcher = null; }
            if (_installer != null) { _installer.Uninstall(); _installer = null; }
            if (_harmony != null) _harmony.UnpatchSelf();
            ModLog.Verbose("Plugin: destroyed (patches removed)");
        }
    }

    /// <summary>
    /// One-time import from the 1.x config file: Enabled and DebugLogging
    /// lived under [General] before 2.0. BepInEx has already parsed the file,
    /// so the keys are found in the orphaned entries and carried over.
    /// </summary>
    internal static class ConfigMigration
    {
        internal static void Run(ConfigFile config)
        {
            // Both calls always run (no short-circuit): each one removes its
            // key from the orphan list.
            bool changed = Import(config, "Enabled", ModSettings.EnableAll)
                         | Import(config, "DebugLogging", ModSettings.DebugLog);
            // Save runs whenever an old key was found, even if its value could not be used, so the
            // file is rewritten without the keys just taken off the orphan list.
            if (changed) config.Save();
        }

        // OrphanedEntries is not public in BepInEx, so it is read by
        // reflection; when it cannot be found the migration is skipped.
        private static System.Collections.Generic.Dictionary<ConfigDefinition, string> Orphans(ConfigFile config)
        {
            // The property is tried first and the field second; if neither exists, or the value is
            // not this dictionary type, the result is null.
            var pi = typeof(ConfigFile).GetProperty("OrphanedEntries",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi != null)
                return pi.GetValue(config, null) as System.Collections.Generic.Dictionary<ConfigDefinition, string>;
            var fi = typeof(ConfigFile).GetField("OrphanedEntries",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return fi == null ? null : fi.GetValue(config) as System.Collections.Generic.Dictionary<ConfigDefinition, string>;
        }

        private static bool Import(ConfigFile config, string oldKey, ConfigEntry<bool> target)
        {
            var def = new ConfigDefinition("General", oldKey);
            var orphans = Orphans(config);
            // A missing key returns false. A found key is removed and returns true even when its
            // text does not parse. Example: raw "false" against a true entry sets the entry to
            // false and logs it, while raw "yes" leaves the entry as it is.
            if (orphans == null || !orphans.TryGetValue(def, out string raw)) return false;
            orphans.Remove(def);
            if (bool.TryParse(raw, out bool value) && target.Value != value)
            {
                target.Value = value;
                ModLog.Info("ConfigMigration: [General] " + oldKey + " = " + value
                    + " carried over to [" + target.Definition.Section + "] " + target.Definition.Key);
            }
            return true;
        }
    }

    internal static class ModSettings
    {
        public static ConfigEntry<bool> EnableAll;
        public static ConfigEntry<bool> CropsEnable;
        public static ConfigEntry<bool> SoundEnable;
        public static ConfigEntry<float> WhooshVolume;
        public static ConfigEntry<float> SlapVolume;
        public static ConfigEntry<bool> ReplaceVanillaSounds;
        public static ConfigEntry<bool> SlapNormalize;
        public static ConfigEntry<bool> DebugLog;

        /// <summary>
        /// A null entry counts as on for the master and child switches but as off for debug, so
        /// reads made before Bind get the defaults. Example: EnableAll false and CropsEnable true
        /// gives CropsOn false.
        /// </summary>
        public static bool On => EnableAll == null || EnableAll.Value;
        public static bool CropsOn => Functions.IsOn(On, CropsEnable == null || CropsEnable.Value);
        public static bool SoundsOn => Functions.IsOn(On, SoundEnable == null || SoundEnable.Value);
        public static bool DebugOn => DebugLog != null && DebugLog.Value;

        internal static void Bind(ConfigFile config)
        {
            EnableAll = config.Bind("General", "EnableAll", true,
                "Switches the whole mod on or off. Needs a game restart: the items and the skill are added when the game starts. "
                + "While it is off the Riding Crop items are unknown to the game, so keep it on for any world or character that uses them, and use the same value as the server.");
            CropsEnable = config.Bind("Crops", "Enable", true,
                "Adds the seven Riding Crops and their RidingCrop skill. Needs a game restart. Use the same value as the server.");
            SoundEnable = config.Bind("Sound", "Enable", true,
                "The crops use their own swing and hit sounds. Off keeps the Club's sounds. Needs a game restart.");
            // The AcceptableValueRange limits the volume to 0 through 1, with 1.0 as the default.
            WhooshVolume = config.Bind("Sound", "WhooshVolume", 1.0f,
                new ConfigDescription("Volume of the swing (whoosh) sound. Needs a game restart.",
                    new AcceptableValueRange<float>(0f, 1f)));
            SlapVolume = config.Bind("Sound", "SlapVolume", 1.0f,
                new ConfigDescription("Volume of the slap sound when the crop hits something. Needs a game restart.",
                    new AcceptableValueRange<float>(0f, 1f)));
            ReplaceVanillaSounds = config.Bind("Sound", "ReplaceVanillaSounds", true,
                "On = the crops only make their own swing and hit sounds. Off = the Club's sounds play as well. Needs a game restart.");
            SlapNormalize = config.Bind("Sound", "SlapNormalize", true,
                "On = when the game starts, cut the quiet lead-in from the start of the slap sound so the impact is heard the moment you hit "
                + "(the slap file has roughly 50-70 ms of build-up before the impact), and raise the sound to the loudest level its data allows. "
                + "Off = use the sound exactly as it is in the asset bundle. Needs a game restart.");
            DebugLog = config.Bind("DebugLog", "Enable", false,
                "Writes detailed lines to the BepInEx log (asset bundle contents, every crop's stats, recipes and stations, "
                + "sound setup, every whoosh, slap and bleed event). Can be changed while the game runs. For troubleshooting only.");
        }
    }

    internal static class Functions
    {
        // A child switch that cannot run on its own is off whatever its entry says.
        internal static bool IsOn(bool enableAll, bool own) => enableAll && own;
    }
}
