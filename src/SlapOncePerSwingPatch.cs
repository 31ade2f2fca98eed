using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop
{
    /**
     * Keeps the slap to one per swing.
     *
     * A hit effect fires once per target hit, so a swing that lands on several
     * targets would play the slap several times. A slap requested within
     * SameSwingSeconds of the last one is disabled before the list is created.
     * Whoosh requests are only logged.
     */
    [HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
    internal static class SlapOncePerSwingPatch
    {
        private const float SameSwingSeconds = 0.25f;

        [HarmonyPrefix]
        private static void Prefix(EffectList __instance)
        {
            EffectList.EffectData[] effects = __instance == null ? null : __instance.m_effectPrefabs;

            if (effects == null)
            {
                return;
            }

            GameObject whoosh = CropSounds.WhooshPrefab;
            GameObject slap = CropSounds.SlapPrefab;

            if (whoosh == null && slap == null)
            {
                return;
            }

            foreach (EffectList.EffectData e in effects)
            {
                if (e == null || e.m_prefab == null)
                {
                    continue;
                }

                if (e.m_prefab == whoosh)
                {
                    ModLog.Verbose("[sound] frame " + Time.frameCount + ": whoosh requested by an effect list (enabled=" + e.m_enabled + ").");
                }
                else if (e.m_prefab == slap)
                {
                    float now = Time.time;
                    bool duplicate = now >= _lastSlapTime && now - _lastSlapTime < SameSwingSeconds;
                    e.m_enabled = !duplicate;

                    if (!duplicate)
                    {
                        _lastSlapTime = now;
                    }

                    ModLog.Verbose(duplicate
                        ? "[sound] frame " + Time.frameCount + ": duplicate slap in the same swing suppressed."
                        : "[sound] frame " + Time.frameCount + ": slap requested by an effect list.");
                }
            }
        }

        private static float _lastSlapTime = -100f;
    }
}
