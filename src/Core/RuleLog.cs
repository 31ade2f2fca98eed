/*
 * Carries the mod's trace lines. Plugin points Sink at ModLog.Verbose and DebugOn at the DebugLog
 * switch; until both are set, IsOn says false, so the trace calls made while the settings are
 * being bound write nothing.
 */
using System;

namespace RidingCrop.Core {
    // The trace switch and its sink, shared by every file of the mod.
    internal static class RuleLog {
        internal static Action<string> Sink;
        internal static Func<bool> DebugOn;

        internal static bool IsOn() {
            return Sink != null && DebugOn != null && DebugOn();
        }

        internal static void Verbose(string message) {
            if (IsOn()) Sink(message);
        }
    }
}
