/*
 * Keeps the mod's BepInEx entries and the on/off gates derived from them. Bind creates every entry
 * once during startup. For the three enable switches it takes the default from Old, which looks
 * for a bool under retired section/key names among the orphaned entries. The gates count an entry
 * that is not yet bound as on, so they read true before Bind, while DebugOn counts it as off.
 * Functions.IsOn makes each module gate depend on the master switch.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using KydlCore.Common;
using RidingCrop.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RidingCrop {
    // The mod's config entries, the derived switches and the bind routine.
    internal static class ModSettings {
        // Master gate: switches the whole mod on or off.
        public static ConfigEntry<bool> EnableMod;

        // The crops and their skill.
        public static ConfigEntry<bool> CropsEnable;

        // The crops' own sounds.
        public static ConfigEntry<bool> SoundEnable;
        /// <summary>
        /// Limited to 0..1 by the AcceptableValueRange given in Bind. Both volume entries start at
        /// full volume.
        /// </summary>
        public static ConfigEntry<float> WhooshVolume;
        public static ConfigEntry<float> SlapVolume;
        public static ConfigEntry<bool> ReplaceVanillaSounds;
        public static ConfigEntry<bool> SlapNormalize;

        public static ConfigEntry<bool> DebugLog;

        public static bool On {
            get { return EnableMod == null || EnableMod.Value; }
        }
        public static bool CropsOn {
            // For example, EnableMod false with CropsEnable true gives IsOn(false, true) = false.
            // The master switch wins whatever the module switch says.
            get { return Functions.IsOn(On, CropsEnable == null || CropsEnable.Value); }
        }
        public static bool SoundsOn {
            get { return Functions.IsOn(On, SoundEnable == null || SoundEnable.Value); }
        }
        public static bool DebugOn {
            // Unlike the other gates, a DebugLog that is not bound yet reads as off.
            get { return DebugLog != null && DebugLog.Value; }
        }

        // Default for a new setting: the first old-named orphaned entry (section/key pairs) that holds a bool, else true.
        private static bool Old(ConfigFile c, params string[] sectionAndKey) {
            if (RuleLog.IsOn()) ModLog.Verbose($"ModSettings.Old(c={(c == null ? string.Empty : c.ToString())})");
            // Only the property is tried here, with no field fallback as in
            // ConfigMigration.Orphans. If it is missing, o is null, the loop never runs and the
            // result is true.
            var p = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var o = p != null ? p.GetValue(c, null) as IDictionary : null;
            // Reads the arguments two at a time; i + 1 < Length drops an odd last element.
            // Old(config, "General", "Enable mod", "General", "EnableAll") checks
            // ("General","Enable mod") first and then ("General","EnableAll").
            for (int i = 0; o != null && i + 1 < sectionAndKey.Length; i += 2) {
                var d = new ConfigDefinition(sectionAndKey[i], sectionAndKey[i + 1]);
                if (o.Contains(d)) {
                    bool v;
                    // A non-string or null value becomes "" and fails to parse, and so does any
                    // text other than true/false. In both cases the search goes on to the next
                    // pair instead of stopping.
                    if (bool.TryParse((o[d] as string ?? "").Trim(), out v)) { if (RuleLog.IsOn()) ModLog.Verbose($"ModSettings.Old: returns {v} (line 55)"); return v; }
                }
            }
            if (RuleLog.IsOn()) ModLog.Verbose($"ModSettings.Old: returns true (line 59) - inputs (c={(c == null ? string.Empty : c.ToString())})");
            // When no old name yields a bool, the new switch defaults to on.
            return true;
        }

        internal static void Bind(ConfigFile config) {
            if (RuleLog.IsOn()) ModLog.Verbose($"ModSettings.Bind(config={(config == null ? string.Empty : config.ToString())})");
            // Old only supplies the default. Once "Enable Mod" is in the file, BepInEx keeps the
            // stored value, and the old orphans are not removed here.
            EnableMod = config.Bind("General", "Enable Mod", Old(config, "General", "Enable mod", "General", "EnableAll"),
                ConfigOrder.First("Switches the whole mod on or off. Needs a game restart: the items and the skill are added when the game starts. While it is off the Riding Crop items are unknown to the game, so keep it on for any world or character that uses them, and use the same value as the server.", null));
            CropsEnable = config.Bind("General", "Enable Crops", Old(config, "Crops", "Enable"),
                "Adds the seven Riding Crops and their RidingCrop skill. Needs a game restart. Use the same value as the server.");
            SoundEnable = config.Bind("General", "Enable Sound", Old(config, "Sound", "Enable"),
                "The crops use their own swing and hit sounds. Off keeps the Club's sounds. Needs a game restart.");
            WhooshVolume = config.Bind("Sound", "WhooshVolume", 1f,
                new ConfigDescription("Volume of the swing (whoosh) sound. Needs a game restart.", new AcceptableValueRange<float>(0f, 1f)));
            SlapVolume = config.Bind("Sound", "SlapVolume", 1f,
                new ConfigDescription("Volume of the slap sound when the crop hits something. Needs a game restart.", new AcceptableValueRange<float>(0f, 1f)));
            ReplaceVanillaSounds = config.Bind("Sound", "ReplaceVanillaSounds", true,
                "On = the crops only make their own swing and hit sounds. Off = the Club's sounds play as well. Needs a game restart.");
            SlapNormalize = config.Bind("Sound", "SlapNormalize", true,
                "On = when the game starts, cut the quiet lead-in from the start of the slap sound so the impact is heard the moment you hit (the slap file has roughly 50-70 ms of build-up before the impact), and raise the sound to the loudest level its data allows. Off = use the sound exactly as it is in the asset bundle. Needs a game restart.");

            // This is the only switch that defaults to off, and DebugOn, ModLog and RuleLog all
            // read it.
            DebugLog = config.Bind("DebugLog", "Enable", false,
                "Writes detailed lines to the BepInEx log (asset bundle contents, every crop's stats, recipes and stations, sound setup, every whoosh, slap and bleed event). Can be changed while the game runs. For troubleshooting only.");
        }
    }

    // Combines the master switch with a module's own switch.
    internal static class Functions {
        // On when both the master switch and the module's own switch are on.
        internal static bool IsOn(bool enableAll, bool own) {
            // Logs through RuleLog while ModSettings logs through ModLog, and it is evaluated
            // every time the CropsOn or SoundsOn getter is read.
            if (RuleLog.IsOn()) RuleLog.Verbose($"Functions.IsOn(enableAll={enableAll}, own={own})");
            bool result = enableAll && own; if (RuleLog.IsOn()) RuleLog.Verbose($"Functions.IsOn: returns {result} (line 14)"); return result;
        }
    }
}
