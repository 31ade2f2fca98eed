/*
 * Carries over two retired [General] keys into the current bool entries that ModSettings.Bind
 * created, so it depends on Bind having run first. Run calls Import once per key. Import gets
 * BepInEx's orphaned-entries dictionary through reflection in Orphans, copies a value that parses
 * as a bool into the target entry, and removes the orphan. Run saves only when an orphan was
 * consumed.
 */
using BepInEx.Configuration;
using KydlCore.Common;
using RidingCrop.Core;
using System.Collections.Generic;
using System.Reflection;

namespace RidingCrop {
    // One-time import of the old [General] settings (Enabled, DebugLogging) into the current entries. Consumed old entries
    // are removed from the config file's orphaned entries and the file is saved again. Idempotent.
    internal static class ConfigMigration {
        internal static void Run(ConfigFile config) {
            if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Run(config={(config == null ? string.Empty : config.ToString())})");
            // The non-short-circuit | makes both Imports run even when the first returns true.
            // With || a consumed "Enabled" would leave "DebugLogging" behind until the next start.
            if (Import(config, "Enabled", ModSettings.EnableMod) | Import(config, "DebugLogging", ModSettings.DebugLog))
                config.Save();                                  // write the imported values into the config file
        }

        // The config file's orphaned entries: read through the "OrphanedEntries" property, else through a field of that name.
        private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config) {
            if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Orphans(config={(config == null ? string.Empty : config.ToString())})");
            // NonPublic is included so the lookup works whether the member is public or not.
            var p = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // When the property exists but its value is not this dictionary type, the cast gives
            // null and the field is never tried.
            if (p != null) { var fromProperty = p.GetValue(config, null) as Dictionary<ConfigDefinition, string>; if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Orphans: returns {fromProperty} (line 36)"); return fromProperty; }
            var f = typeof(ConfigFile).GetField("OrphanedEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var fromField = f == null ? null : f.GetValue(config) as Dictionary<ConfigDefinition, string>; if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Orphans: returns {fromField} (line 40)"); return fromField;
        }

        // Copy the old-named setting into the new entry (if it differs) and drop the old line from the orphan
        // list. Returns true when an orphan was consumed (the file must be re-saved).
        private static bool Import(ConfigFile config, string oldKey, ConfigEntry<bool> target) {
            var def = new ConfigDefinition("General", oldKey);
            // The dictionary comes back by reference, so the Remove below changes the config
            // file's own orphan set, and that is the set Save writes from.
            var orphans = Orphans(config);
            string raw;
            // With no orphan dictionary or no old key, nothing is consumed and Run is not asked to
            // save.
            if (orphans == null || !orphans.TryGetValue(def, out raw)) { if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Import: returns false (line 50) - inputs (config={(config == null ? string.Empty : config.ToString())}, oldKey={oldKey}, target={(target == null ? string.Empty : target.ToString())})"); return false; }
            // The old line is removed even if its value does not parse. For example, "Enabled =
            // yes" leaves EnableMod unchanged, Import returns true and the file is saved without
            // the line.
            orphans.Remove(def);
            bool imported;
            // bool.TryParse ignores case ("TRUE" parses). An old value equal to the current one is
            // consumed without writing or logging.
            if (bool.TryParse(raw, out imported) && target.Value != imported) {
                target.Value = imported;
                ModLog.Info("ConfigMigration: [General] " + oldKey + " = " + imported + " carried over to [" + target.Definition.Section + "] " + target.Definition.Key);
            }
            if (RuleLog.IsOn()) ModLog.Verbose($"ConfigMigration.Import: returns true (line 61) - inputs (config={(config == null ? string.Empty : config.ToString())}, oldKey={oldKey}, target={(target == null ? string.Empty : target.ToString())})");
            return true;
        }
    }
}
