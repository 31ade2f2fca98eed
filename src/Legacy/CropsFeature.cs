using Jotunn.Managers;
using KydlCore.Common;
using KydlCore.Core;
using Debug = System.Diagnostics.Debug;

namespace RidingCrop.Legacy
{
    /// <summary>
    /// The riding crops, as an <see cref="IFeature" /> for the feature supervisor, which compares its
    /// lifecycle against config: asset bundle load, crop + skill registration.
    /// </summary>
    internal sealed class CropsFeature : IFeature
    {
        internal const string FeatureId = "crops";

        private static bool _registered;

        /// <summary>True while the crops feature is started.</summary>
        internal static bool Running { get; private set; }

        public string Id => FeatureId;

        public bool IsEnabled()
        {
            return ModSettings.CropsOn;
        }

        public bool Start()
        {
            if (!_registered)
            {
                if (!Plugin.InStartup)
                {
                    // Asset bundle load and prefab registration are startup work. A mid-game toggle
                    // records enabled; the crops appear on the next game start, matching every other
                    // once-per-session registration in the mod.
                    ModLog.Warn("CropsFeature: switched on after startup - the crops and the skill are added at the next game start");
                    Running = true;
                    return true;
                }

                _registered = true;
                if (!CropAssets.Load())
                {
                    ModLog.Error("CropsFeature: the crops were NOT added because the asset bundle could not be loaded");
                    return false;
                }

                CropSkill.Register();
                PrefabManager.OnVanillaPrefabsAvailable += CropItems.AddAll;
            }

            Running = true;
            ModLog.Verbose("CropsFeature: started");
            return Running;
        }

        public bool Stop()
        {
            // Registration cannot be torn down at runtime; the items and the skill stay until the
            // game restarts.
            Running = false;
            ModLog.Verbose("CropsFeature: stopped (items and skill stay until the game restarts)");
            return !Running;
        }
    }
}
