// Stands in for KydlCore's plugin: the loader starts it before the mods that depend on it. It learns
// when the game's ObjectDB wakes and then hands the game what the mods queued or contributed.
using BepInEx;
using HarmonyLib;
using KydlCore.Common;
using KydlCore.Features.Items.Contracts;

namespace KydlCore
{
    [BepInPlugin(Guid, "KydlCore", "1.2.1")]
    public class KydlCorePlugin : BaseUnityPlugin
    {
        public const string Guid = "com.velvemex.KydlCore";

        private void Awake()
        {
            new Harmony(Guid).PatchAll(typeof(KydlCorePlugin).Assembly);
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDBAwake
        {
            private static void Postfix(ObjectDB __instance)
            {
                KyPrefabs.RunWhenVanillaAvailable();
                KyStatusEffects.AddTo(__instance);
                KyItems.AddTo(__instance);
            }
        }
    }
}
