/*
 * Runs the crop family as a switchable feature. The first Start during startup loads the asset
 * bundle, registers the skill and defers CropItems.AddAll until the stock prefabs exist.
 * _registered makes that setup a one-time step, so later Start and Stop calls only flip Running. A
 * Start that comes after startup with nothing registered only marks the feature as running.
 */
using KydlCore.Common;
using KydlCore.Core;
using RidingCrop.Core;
using UnityEngine;

namespace RidingCrop
{
    // ====================================================================================
    // CropsFeature - the family's feature.
    //
    // It loads the asset bundle, registers the Riding Crop skill (CropSkill.Register),
    // and clones the items when vanilla Valheim is around
    // (KyPrefabs.WhenVanillaAvailable -> CropItems.AddAll).
    //
    // Turning it off does not remove the items: the skill and the items stay registered
    // until the game restarts.
    // ====================================================================================
    internal sealed class CropsFeature : IFeature
    {
        /// <summary>
        /// The id this feature reports through Id.
        /// </summary>
        internal const string FeatureId = "crops";

        /// <summary>
        /// Set before the bundle loads, so a failed load is not attempted again on a later Start.
        /// </summary>
        private static bool _registered;

        public string Id { get { return FeatureId; } }
        /// <summary>
        /// Tracks the switch only; the items and the skill stay registered whatever it says.
        /// </summary>
        internal static bool Running { get; private set; }

        /// <summary>
        /// Reads the user's setting, not Running.
        /// </summary>
        public bool IsEnabled() { return ModSettings.CropsOn; }

        public bool Start()
        {
            // A mid-session option toggle arrives here after startup - registering then
            // would be too late for the items
            if (!_registered && !Plugin.InStartup)
            {
                ModLog.Warn("CropsFeature: switched on after startup - the crops " +
                          "and the skill are added at the next game start - inStartup=" + Plugin.InStartup + ", registered=" + _registered);
                Running = true;
                if (RuleLog.IsOn()) ModLog.Verbose("CropsFeature.Start: returns true because the game is past startup (InStartup=" + Plugin.InStartup + ", registered=" + _registered + ") (line 32)");
                // Returning true here reports the feature as on even though nothing was added.
                return true;
            }
            if (!_registered)
            {
                _registered = true;
                if (!CropAssets.Load())
                {
                    // no bundle, no textures: there is nothing to clone
                    ModLog.Error("CropsFeature: the crops were NOT added because the asset " +
                              "bundle could not be loaded - registered=" + _registered);
                    if (RuleLog.IsOn()) ModLog.Verbose("CropsFeature.Start: returns false because the asset bundle could not be loaded (registered=" + _registered + ") (line 39)");
                    return false;
                }
                CropSkill.Register();   // Skills.SkillType.None on failure: the items stay on the Club skill
                // AddAll clones the Club, so it is queued until the stock prefabs are available.
                KyPrefabs.WhenVanillaAvailable(CropItems.AddAll);
            }
            Running = true;
            ModLog.Verbose("CropsFeature: started - running=" + Running + ", registered=" + _registered);
            if (RuleLog.IsOn()) ModLog.Verbose($"CropsFeature.Start: returns {Running} (line 51)");
            return Running;
        }

        /// <summary>
        /// Only clears Running and returns true; nothing registered is undone.
        /// </summary>
        public bool Stop()
        {
            Running = false;
            ModLog.Verbose("CropsFeature: stopped (items and skill stay until the game " +
                      "restarts) - running=" + Running + ", registered=" + _registered);
            if (RuleLog.IsOn()) ModLog.Verbose($"CropsFeature.Stop: returns {!Running} (line 58)");
            return !Running;
        }
    }
}
