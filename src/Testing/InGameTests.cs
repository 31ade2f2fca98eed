/*
 * Four checks, each returning a string that starts with PASS, FAIL or SKIP, cover the mod's state
 * in order: bound config, loaded asset bundle, crops present in the ObjectDB and registered skill.
 * The selftest hook hands this type to TestLabSupport.RunInGameTests. A check reports SKIP when
 * its feature is switched off or it needs a world that is not there, and FAIL only when something
 * it depends on did not happen.
 */
using System.Linq;
using KydlCore.Common;

namespace RidingCrop.Testing
{
    // Self-test of the mod assembly inside the game, run through the
    // "ridingcrop.selftest" hook in ModTestHooks. SKIP is valid (no world,
    // crops off, EnableMod off).
    internal static class InGameTests
    {
        /// <summary>
        /// The null check on EnableMod and DebugLog has to come first, because the PASS message
        /// reads DebugLog.Value. A mod switched off in the config counts as a SKIP, not a FAIL.
        /// </summary>
        private static string Startup_ConfigBound()
        {
            if (ModSettings.EnableMod == null || ModSettings.DebugLog == null)
            {
                return "FAIL: ModSettings.Bind did not run (EnableMod / DebugLog null)";
            }

            string result = (ModSettings.On
                ? "PASS: EnableMod on, crops " + ModSettings.CropsOn + ", sounds " + ModSettings.SoundsOn + ", debug log " + ModSettings.DebugLog.Value
                : "SKIP: EnableMod is off in the config");

            ModLog.Verbose("InGameTests: Startup_ConfigBound -> " + result);
            return result;
        }

        private static string Startup_BundleLoaded()
        {
            if (!ModSettings.CropsOn)
            {
                return "SKIP: crops are off";
            }

            // CropAssets.Loaded alone decides the result. The PASS message adds how many colour
            // textures the bundle held, so a short bundle still shows up in the log.
            string result = (CropAssets.Loaded
                ? "PASS: bundle has the mesh and " + CropAssets.Albedos.Count + " colour texture(s)"
                : "FAIL: the asset bundle did not load (mesh or colour textures missing)");

            ModLog.Verbose("InGameTests: Startup_BundleLoaded -> " + result);
            return result;
        }

        private static string World_AllCropsRegistered()
        {
            // With no world there is no ObjectDB to ask, so this check comes before the CropsOn
            // check.
            if (ObjectDB.instance == null)
            {
                return "SKIP: no world";
            }

            if (!ModSettings.CropsOn)
            {
                return "SKIP: crops are off";
            }

            // Collects every missing prefab name, not just the first one, so a FAIL lists all of
            // the crops that failed to register.
            string[] missing = CropTable.All
                .Where(c => ObjectDB.instance.GetItemPrefab(c.PrefabName) == null)
                .Select(c => c.PrefabName)
                .ToArray();

            string result = (missing.Length == 0
                ? "PASS: all " + CropTable.All.Length + " crops are in the ObjectDB"
                : "FAIL: missing crop(s): " + string.Join(", ", missing));

            ModLog.Verbose("InGameTests: World_AllCropsRegistered -> " + result);
            return result;
        }

        private static string World_SkillRegistered()
        {
            if (!ModSettings.CropsOn)
            {
                return "SKIP: crops are off";
            }

            // Unlike the crop check, this one needs no world. A skill type of None is read as a
            // skill that was never registered.
            string result = CropSkill.Type != Skills.SkillType.None
                ? "PASS: skill registered as " + CropSkill.Type
                : "FAIL: the RidingCrop skill is not registered";

            ModLog.Verbose("InGameTests: World_SkillRegistered -> " + result);
            return result;
        }
    }
}
