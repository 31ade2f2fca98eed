using FensaroCore.Common;
using FensaroCore.Core;

namespace RidingCrop
{
    /**
     * The sounds on the riding crops - a whoosh on the swing and a slap on the hit.
     *
     * The sounds are installed on the items' shared data, which is not undone
     * once applied, so starting or stopping this feature takes effect at the
     * next game start.
     */
    internal sealed class SoundsFeature : IFeature
    {
        internal const string FeatureId = "sounds";

        public string Id { get { return FeatureId; } }

        public bool IsEnabled()
        {
            return ModSettings.SoundsOn;
        }

        public bool Start()
        {
            Running = true;
            ModLog.Verbose("SoundsFeature: started");
            return Running;
        }

        public bool Stop()
        {
            Running = false;
            ModLog.Verbose("SoundsFeature: stopped (the sounds on the items change at the next game start)");
            return !Running;
        }

        /** "Running" is what this mod decided, not what Valheim has loaded right
         *  now. */
        internal static bool Running { get; private set; }
    }
}
