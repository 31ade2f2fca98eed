using System.Reflection;
using HarmonyLib;
using FensaroCore.Common;

namespace RidingCrop
{
    /**
     * Applies the mod's Harmony patches from the assembly's own attributes,
     * logs every patched method, and logs a failed PatchAll instead of letting
     * the exception escape.
     */
    internal static class PatchInstaller
    {
        /**
         * Patches every Harmony patch declared in the given assembly. Returns
         * whether PatchAll succeeded.
         */
        internal static bool Apply(Harmony harmony, Assembly assembly)
        {
            try
            {
                harmony.PatchAll(assembly);

                int count = 0;

                foreach (MethodBase patched in harmony.GetPatchedMethods())
                {
                    count++;

                    ModLog.Verbose("PatchInstaller: patched " + (patched.DeclaringType == null ? "" : patched.DeclaringType.ToString()) + "." + patched.Name);
                }

                ModLog.Verbose("PatchInstaller: Harmony patched " + count + " method(s)");
                return true;
            }
            catch (HarmonyException receiverEx)
            {
                ModLog.Error("PatchInstaller: Harmony PatchAll failed - the slap may play twice when a swing hits several targets. " + receiverEx.GetType().Name + ": " + receiverEx.Message);
                return false;
            }
        }
    }
}
