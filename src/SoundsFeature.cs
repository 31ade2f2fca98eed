/*
 * Exposes the sound switch as a feature with the id "sounds". IsEnabled reads
 * ModSettings.SoundsOn, while Start and Stop only set the static Running flag and both return
 * true.
 */
using KydlCore.Common;
using KydlCore.Core;
using RidingCrop.Core;

namespace RidingCrop
{
    // The feature flag for the crop's sounds. Stop() acts on the item sounds at the next
    // game start - they are only built once.
    internal sealed class SoundsFeature : IFeature
    {
        internal const string FeatureId = "sounds";

        /// <summary>
        /// Set only by Start and Stop. CropSounds.Apply reads ModSettings.SoundsOn, not this flag.
        /// </summary>
        internal static bool Running { get; private set; }

        public string Id { get { return FeatureId; } }

        public bool IsEnabled()
        {
            return ModSettings.SoundsOn;
        }

        public bool Start()
        {
            Running = true;
            ModLog.Verbose("SoundsFeature: started (Running=" + Running + ")");
            if (RuleLog.IsOn()) ModLog.Verbose("SoundsFeature.Start: returns " + Running + " (line 25)");
            return Running;
        }

        public bool Stop()
        {
            Running = false;
            ModLog.Verbose("SoundsFeature: stopped (the sounds on the items change at the next game start) - running=" + Running);
            // True means the stop went through, since Running was just cleared.
            if (RuleLog.IsOn()) ModLog.Verbose("SoundsFeature.Stop: returns " + !Running + " (line 32)");
            return !Running;
        }
    }
}
