// Stands in for HarmonyX's Harmony.UnpatchSelf, handed on to Lib.Harmony.
namespace HarmonyLib {
    public static class HarmonyExtensions {
        public static void UnpatchSelf(this Harmony harmony) {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
