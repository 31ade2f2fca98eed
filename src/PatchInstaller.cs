/*
 * Runs Harmony's PatchAll over one assembly, then logs each method this Harmony instance has
 * patched, with a count.
 */
using System.Reflection;
using HarmonyLib;
using KydlCore.Common;

namespace RidingCrop
{
    // Applies the mod's Harmony patches and logs every patched method.
    internal static class PatchInstaller
    {
        // Patches every Harmony-annotated class in |assembly| on |harmony|. Returns false when
        // Harmony throws, so the caller can leave its feature idle.
        internal static bool Apply(Harmony harmony, Assembly assembly)
        {
            try
            {
                harmony.PatchAll(assembly);

                int count = 0;
                // GetPatchedMethods lists the methods patched under this instance's id, so the
                // count also includes methods patched by earlier calls on the same instance.
                foreach (MethodBase patchedMethod in harmony.GetPatchedMethods())
                {
                    count++;
                    ModLog.Verbose("PatchInstaller: patched " + patchedMethod.DeclaringType + "." + patchedMethod.Name);
                }

                ModLog.Verbose("PatchInstaller: Harmony patched " + count + " method(s)");
                return true;
            }
            catch (HarmonyException e)
            {
                ModLog.Error("PatchInstaller: Harmony PatchAll failed - the slap may play twice when a swing hits several targets. " + e.GetType().Name + ": " + e.Message);
                return false;
            }
        }
    }
}
