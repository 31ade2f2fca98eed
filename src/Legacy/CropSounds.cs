using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop.Legacy
{
    /**
     * Adds the riding crop sounds to the items: a whoosh when the crop is swung
     * and a slap when it hits. Both are clones of a vanilla sound prefab that
     * play the mod's own clips; SlapOncePerSwingPatch keeps the slap to one per
     * swing.
     */
    internal static class CropSounds
    {
        /** Gain applied to the clip data of both sounds, on top of the volume
         *  settings, which are set on the ZSFX. */
        private const float SoundGain = 1.5f;

        private static bool _ready;

        /** The cloned sound prefabs, read by the hit patch and the test hooks. */
        internal static GameObject WhooshPrefab { get; private set; }
        internal static GameObject SlapPrefab { get; private set; }

        /** Called from the object patch, once per riding crop per game. */
        internal static void Apply(ItemDrop.ItemData.SharedData shared)
        {
            if (!ModSettings.SoundsOn)
            {
                ModLog.Verbose("CropSounds: sounds are off, the crop keeps the Club's sounds.");
                return;
            }

            Prepare(shared);

            bool replace = ModSettings.ReplaceVanillaSounds.Value;

            if (WhooshPrefab != null)
            {
                bool hadOwn = HasSound(shared.m_startEffect);
                bool hadTrigger = HasSound(shared.m_triggerEffect);

                if (replace)
                {
                    shared.m_startEffect = WithoutSounds(shared.m_startEffect);
                    shared.m_triggerEffect = WithoutSounds(shared.m_triggerEffect);
                }

                if (hadOwn)
                {
                    shared.m_startEffect = With(shared.m_startEffect, WhooshPrefab);
                }

                // Without a start sound the whoosh needs a home anyway, or a swung
                // crop would be silent until it hits something.
                if (hadTrigger || !hadOwn)
                {
                    shared.m_triggerEffect = With(shared.m_triggerEffect, WhooshPrefab);
                }
            }

            if (SlapPrefab != null)
            {
                if (replace)
                {
                    shared.m_hitEffect = WithoutSounds(shared.m_hitEffect);
                    shared.m_hitTerrainEffect = WithoutSounds(shared.m_hitTerrainEffect);
                }

                // Always, replaced or not.
                shared.m_hitEffect = With(shared.m_hitEffect, SlapPrefab);
                shared.m_hitTerrainEffect = With(shared.m_hitTerrainEffect, SlapPrefab);
            }
        }

        private static void Prepare(ItemDrop.ItemData.SharedData shared)
        {
            if (_ready)
            {
                return;
            }

            // Once only, even when it finds nothing.
            _ready = true;

            if (CropAssets.WhooshClip == null && CropAssets.SlapClip == null)
            {
                return;
            }

            LogEffects("m_startEffect", shared.m_startEffect);
            LogEffects("m_triggerEffect", shared.m_triggerEffect);
            LogEffects("m_hitEffect", shared.m_hitEffect);
            LogEffects("m_hitTerrainEffect", shared.m_hitTerrainEffect);

            GameObject template = FindTemplate(shared);

            if (template == null)
            {
                ModLog.Warn("CropSounds: no vanilla sound prefab found to copy; the crops keep the Club's sounds.");
                return;
            }

            ModLog.Verbose("CropSounds: using vanilla sound prefab '" + template.name + "' as the template.");

            // The gain is fixed, not gated on ReplaceVanillaSounds.
            float gain = SoundGain;

            if (CropAssets.WhooshClip != null)
            {
                WhooshPrefab = CreatePrefab("sfx_ridingcrop_whoosh", template, CropAssets.WhooshClip, ModSettings.WhooshVolume.Value, gain, false);
            }

            if (CropAssets.SlapClip != null)
            {
                SlapPrefab = CreatePrefab("sfx_ridingcrop_slap", template, CropAssets.SlapClip, ModSettings.SlapVolume.Value, gain, true);
            }
        }

        /** Removes the silence before the slap and peaks what is left, as a new
         *  clip; the source clip is left as it is. */
        private static AudioClip PrepareClip(AudioClip source)
        {
            try
            {
                source.LoadAudioData();

                int frames = source.samples;
                int channels = source.channels;
                float[] data = new float[frames * channels];

                if (frames == 0 || !source.GetData(data, 0))
                {
                    ModLog.Warn("CropSounds: slap clip '" + source.name + "' could not be read; using it unchanged.");
                    return source;
                }

                float peak = SoundMath.Peak(data);

                if (peak < 0.0001f)
                {
                    ModLog.Warn("CropSounds: slap clip '" + source.name + "' is silent; using it unchanged.");
                    return source;
                }

                int onset = SoundMath.OnsetFrame(data, channels, peak, 0.10f);
                int start = SoundMath.StartFrame(onset, source.frequency);
                float gain = SoundMath.NormalizeGain(peak);
                float[] prepared = SoundMath.TrimAndNormalize(data, channels, source.frequency, start, gain);

                AudioClip clip = AudioClip.Create(
                    source.name + "_prepared",
                    prepared.Length / channels,
                    channels,
                    source.frequency,
                    false);
                clip.SetData(prepared, 0);
                clip.hideFlags = HideFlags.DontUnloadUnusedAsset;

                ModLog.Verbose(
                    "CropSounds: slap clip '" + source.name + "': peak " + peak.ToString("0.000") +
                    ", amplified x" + gain.ToString("0.00") +
                    ", removed " + (start * 1000f / source.frequency).ToString("0") + " ms of lead-in.");
                return clip;
            }
            catch (Exception e)
            {
                ModLog.Warn("CropSounds: slap clip could not be prepared (" + e.Message + "); using it unchanged.");
                return source;
            }
        }

        /** Applies the gain to a copy of the clip; the soft limiter in SoundMath
         *  keeps the result from clipping. */
        private static AudioClip ApplyGain(AudioClip source, float gain, string label)
        {
            if (source == null || Mathf.Abs(gain - 1f) < 0.001f)
            {
                return source;
            }

            try
            {
                source.LoadAudioData();

                int frames = source.samples;
                int channels = source.channels;
                float[] data = new float[frames * channels];

                if (frames == 0 || !source.GetData(data, 0))
                {
                    ModLog.Warn("CropSounds: " + label + ": clip '" + source.name + "' could not be read, so the gain was NOT applied.");
                    return source;
                }

                float before, after;
                int limited;
                SoundMath.ApplyGain(data, gain, out before, out after, out limited);

                AudioClip clip = AudioClip.Create(source.name + "_gain", frames, channels, source.frequency, false);
                clip.SetData(data, 0);
                clip.hideFlags = HideFlags.DontUnloadUnusedAsset;

                ModLog.Verbose(
                    "CropSounds: " + label + ": gain x" + gain.ToString("0.##") +
                    " applied, peak " + before.ToString("0.000") + " -> " + after.ToString("0.000") +
                    (limited > 0 ? ", soft limiter touched " + limited + " samples." : ", no limiting needed."));
                return clip;
            }
            catch (Exception e)
            {
                ModLog.Warn("CropSounds: " + label + ": the gain could not be applied (" + e.Message + "); using the clip unchanged.");
                return source;
            }
        }

        /**
         * Clones a vanilla sound prefab for one Riding Crop sound and fills it with
         * our clip. A clone, not a new prefab, because the ZSFX component and the
         * AudioSource setup the game needs are already on the template.
         * PrefabManager.AddPrefab then registers the clone.
         */
        private static GameObject CreatePrefab(string prefabName, GameObject template, AudioClip clip, float volume, float gain, bool critical)
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, template);

            if (prefab == null)
            {
                ModLog.Warn("CropSounds: could not create sound prefab '" + prefabName + "'.");
                return null;
            }

            // The slap is prepared before the gain is applied; an intermediate
            // prepared clip that the gain replaced is destroyed.
            AudioClip original = clip;

            if (critical && ModSettings.SlapNormalize.Value)
            {
                clip = PrepareClip(clip);
            }

            AudioClip preparedCopy = clip;

            clip = ApplyGain(clip, gain, prefabName);

            if (preparedCopy != original && clip != preparedCopy)
            {
                UnityEngine.Object.Destroy(preparedCopy);
            }

            // The template can carry more than one ZSFX, and every one of them has
            // its own clip array.
            ZSFX[] sounds = prefab.GetComponentsInChildren<ZSFX>(true);

            foreach (ZSFX sfx in sounds)
            {
                sfx.m_audioClips = new[] { clip };
                sfx.m_minVol = volume;
                sfx.m_maxVol = volume;

                // The clone still carries the template's hash; give it its own name's.
                sfx.m_hash = prefabName.GetStableHashCode();

                if (critical)
                {
                    // A slap must not lose its place to a limit or wait - the point
                    // of it is to be heard the moment the crop touches something.
                    sfx.m_maxConcurrentSources = 0;
                    sfx.m_minDelay = 0f;
                    sfx.m_maxDelay = 0f;
                    sfx.m_fadeInDuration = 0f;
                    sfx.m_fadeOutOnAwake = false;
                }
            }

            AudioSource[] sources = prefab.GetComponentsInChildren<AudioSource>(true);

            foreach (AudioSource source in sources)
            {
                // So no source of the clone still points at the vanilla clip.
                source.clip = clip;

                if (critical)
                {
                    source.priority = 0;
                    source.spatialBlend = 0f;
                    source.loop = false;
                }
            }

            // A diagnostic component, so the log can say what was really played
            // and whether the AudioSource was in a state to make a sound.
            prefab.AddComponent<RidingCropSoundProbe>().Label = prefabName;

            PrefabManager.Instance.AddPrefab(prefab);

            ModLog.Verbose(
                "CropSounds: sound prefab '" + prefabName + "' created (" + sounds.Length +
                " ZSFX, clip '" + clip.name + "', " + clip.length.ToString("0.00") + "s).");
            return prefab;
        }

        /** Looks for a prefab that already plays a weapon sound, so the sound it
         *  takes on is one the engine already knows. First an "sfx_" sound from
         *  the weapon's own effect lists, then a few known sword and club sounds,
         *  and when nothing matches, the first sound prefab of the weapon. */
        private static GameObject FindTemplate(ItemDrop.ItemData.SharedData shared)
        {
            List<GameObject> fromEffects = new List<GameObject>();

            foreach (EffectList list in new[] { shared.m_triggerEffect, shared.m_startEffect, shared.m_hitEffect, shared.m_hitTerrainEffect })
            {
                if (list == null || list.m_effectPrefabs == null)
                {
                    continue;
                }

                foreach (EffectList.EffectData e in list.m_effectPrefabs)
                {
                    if (e != null && e.m_prefab != null && IsSound(e.m_prefab))
                    {
                        fromEffects.Add(e.m_prefab);
                    }
                }
            }

            GameObject chosen = fromEffects.FirstOrDefault(c => c.name.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase));

            if (chosen != null)
            {
                return chosen;
            }

            foreach (string name in new[] { "sfx_club_hit", "sfx_sword_hit", "sfx_sword_swing", "sfx_club_swing" })
            {
                GameObject candidate = PrefabManager.Instance.GetPrefab(name);

                if (candidate != null && IsSound(candidate))
                {
                    return candidate;
                }
            }

            return fromEffects.FirstOrDefault();
        }

        private static bool IsSound(GameObject prefab)
        {
            return prefab != null && prefab.GetComponent<ZSFX>() != null;
        }

        private static bool HasSound(EffectList list)
        {
            return list != null && list.m_effectPrefabs != null && list.m_effectPrefabs.Any(e => e != null && e.m_prefab != null && IsSound(e.m_prefab));
        }

        /** Drops every sound spawn, keeping the other effects, and builds a NEW
         *  list rather than touching the cloned asset. */
        private static EffectList WithoutSounds(EffectList list)
        {
            List<EffectList.EffectData> kept = list == null || list.m_effectPrefabs == null
                ? new List<EffectList.EffectData>()
                : list.m_effectPrefabs.Where(e => e != null && (e.m_prefab == null || !IsSound(e.m_prefab))).ToList();

            return new EffectList { m_effectPrefabs = kept.ToArray() };
        }

        /** Rebuilds the list rather than editing it in place, so the list Valheim
         *  already knows is never changed behind its back. */
        private static EffectList With(EffectList list, GameObject prefab)
        {
            List<EffectList.EffectData> spawns = list == null || list.m_effectPrefabs == null
                ? new List<EffectList.EffectData>()
                : list.m_effectPrefabs.Where(e => e != null).ToList();

            spawns.Add(new EffectList.EffectData { m_prefab = prefab, m_enabled = true, m_variant = -1 });
            return new EffectList { m_effectPrefabs = spawns.ToArray() };
        }

        private static void LogEffects(string label, EffectList list)
        {
            if (!ModSettings.DebugOn)
            {
                return;
            }

            string names = list == null || list.m_effectPrefabs == null
                ? "(none)"
                : string.Join(", ", list.m_effectPrefabs.Where(e => e != null).Select(e => (e.m_prefab != null ? e.m_prefab.name : "null") + (e.m_prefab != null && IsSound(e.m_prefab) ? "[sound]" : "")).ToArray());

            ModLog.Verbose("CropSounds: Club " + label + ": " + names);
        }
    }

    /**
     * Logs when a riding crop sound is spawned and, one frame later, the state
     * of its AudioSource. Only with the debug log on.
     */
    public class RidingCropSoundProbe : MonoBehaviour
    {
        public string Label = "sound";

        void OnEnable()
        {
            if (!ModSettings.DebugOn)
            {
                return;
            }

            ModLog.Verbose("[sound] frame " + Time.frameCount + ": '" + Label + "' spawned at " + transform.position + ".");
            StartCoroutine(ReportNextFrame());
        }

        private IEnumerator ReportNextFrame()
        {
            int frame = Time.frameCount;
            yield return null;

            AudioSource source = GetComponentInChildren<AudioSource>();

            if (source == null)
            {
                ModLog.Verbose("[sound] frame " + frame + ": '" + Label + "' has no AudioSource.");
                yield break;
            }

            ModLog.Verbose(
                "[sound] frame " + frame + ": '" + Label + "' one frame later playing=" + source.isPlaying +
                ", volume=" + source.volume.ToString("0.##") +
                ", clip=" + (source.clip != null ? source.clip.name : "none") +
                ", mute=" + source.mute +
                ", priority=" + source.priority +
                ", spatialBlend=" + source.spatialBlend.ToString("0.##") +
                ", listener volume=" + AudioListener.volume.ToString("0.##") + ".");
        }
    }
}
