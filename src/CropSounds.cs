/*
 * Builds two sound prefabs once, the whoosh and the slap, and splices them into a weapon's swing
 * and hit effect lists. Apply is the entry point: it checks the sound switch and calls Prepare. On
 * its first call Prepare picks a vanilla ZSFX prefab as a template, and CreatePrefab clones it,
 * runs the clip through PrepareClip and ApplyGain, and points every ZSFX and AudioSource at the
 * result. The prefabs live in static properties, so later items reuse them while Apply rebuilds
 * each item's EffectLists with With and WithoutSounds. A RidingCropSoundProbe on each prefab logs
 * its spawns to the debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KydlCore.Common;
using RidingCrop.Core;
using UnityEngine;

namespace RidingCrop
{
    // Sounds come from two prefabs wired into the item's EffectLists - the swing whoosh and
    // the hit slap. Each prefab is a copy of a vanilla sound prefab with the crop's clip in it.
    internal static class CropSounds
    {
        /// <summary>
        /// Gain that ApplyGain gives every crop clip. Samples that end up above 0.7 are
        /// soft-limited, so a 0.6 sample comes out at about 0.87 instead of 0.9.
        /// </summary>
        private const float SoundGain = 1.5f;

        /// <summary>
        /// Null until Prepare builds it. It stays null when its clip is missing, no template is
        /// found or cloning fails, and Apply then leaves that sound's effect lists as they were.
        /// </summary>
        internal static GameObject WhooshPrefab { get; private set; }
        internal static GameObject SlapPrefab { get; private set; }

        /// <summary>
        /// Set at the start of Prepare's first run, before any work. A failed build is therefore
        /// not retried, and every later item gets the same prefabs or none.
        /// </summary>
        private static bool _ready;

        internal static void Apply(ItemDrop.ItemData.SharedData shared)
        {
            if (!ModSettings.SoundsOn)
            {
                ModLog.Verbose("CropSounds: sounds are off, the crop keeps the Club's sounds - soundsOn=" + ModSettings.SoundsOn);
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.Apply: returns because the sounds are off (soundsOn=" + ModSettings.SoundsOn + ") (line 36)");
                return; // the Club's own sounds are kept
            }

            Prepare(shared);

            // When true, existing sound entries are stripped before the crop's sound is added;
            // when false, the crop's sound plays alongside them.
            bool replace = ModSettings.ReplaceVanillaSounds.Value;

            // Whoosh: goes onto the swing effects that already carry a sound; the trigger
            // effect gets it too when the start effect had none.
            if (WhooshPrefab != null)
            {
                // Both flags are read before WithoutSounds runs, so they describe the effects as
                // they came in and still steer where the whoosh goes after a replace.
                bool hadStart = HasSound(shared.m_startEffect);
                bool hadTrigger = HasSound(shared.m_triggerEffect);

                if (replace)
                {
                    shared.m_startEffect = WithoutSounds(shared.m_startEffect);
                    shared.m_triggerEffect = WithoutSounds(shared.m_triggerEffect);
                }

                if (hadStart) shared.m_startEffect = With(shared.m_startEffect, WhooshPrefab);
                // Traced: sounds on both lists put the whoosh on both; a sound only on start puts
                // it on start only; no sound on either puts it on the trigger only, so some swing
                // effect always carries it.
                if (hadTrigger || !hadStart) shared.m_triggerEffect = With(shared.m_triggerEffect, WhooshPrefab);
            }

            if (SlapPrefab != null)
            {
                if (replace)
                {
                    shared.m_hitEffect = WithoutSounds(shared.m_hitEffect);
                    shared.m_hitTerrainEffect = WithoutSounds(shared.m_hitTerrainEffect);
                }
                // The slap rides on every hit, on targets and on the ground.
                shared.m_hitEffect = With(shared.m_hitEffect, SlapPrefab);
                shared.m_hitTerrainEffect = With(shared.m_hitTerrainEffect, SlapPrefab);
            }
        }

        private static void Prepare(ItemDrop.ItemData.SharedData shared)
        {
            if (_ready)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.Prepare: returns (line 80) - inputs (shared=" + shared + ")");
                return;
            }
            _ready = true;

            if (CropAssets.WhooshClip == null && CropAssets.SlapClip == null)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.Prepare: returns (line 86) - inputs (shared=" + shared + ")");
                return;
            }

            // Writes only when the debug log is on, and records the lists as received, before any
            // crop prefab is added.
            LogEffects("m_startEffect", shared.m_startEffect);
            LogEffects("m_triggerEffect", shared.m_triggerEffect);
            LogEffects("m_hitEffect", shared.m_hitEffect);
            LogEffects("m_hitTerrainEffect", shared.m_hitTerrainEffect);

            // The template comes from the effects of the first item Prepare sees, so that item's
            // sound prefabs decide what every crop sound is cloned from.
            GameObject template = FindTemplate(shared);
            if (template == null)
            {
                ModLog.Warn("CropSounds: no vanilla sound prefab found to copy; the crops keep the Club's sounds - whooshClip=" + (CropAssets.WhooshClip != null) + ", slapClip=" + (CropAssets.SlapClip != null));
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.Prepare: returns because no vanilla sound prefab was found (template=" + (template != null) + ") (line 98)");
                return;
            }
            ModLog.Verbose("CropSounds: using vanilla sound prefab '" + template.name + "' as the template.");

            // The gain raises the clips while the soft limiter holds the loudest samples
            // under the knee.
            if (CropAssets.WhooshClip != null)
                WhooshPrefab = CreatePrefab("sfx_ridingcrop_whoosh", template, CropAssets.WhooshClip, ModSettings.WhooshVolume.Value, SoundGain, false);
            if (CropAssets.SlapClip != null)
                SlapPrefab = CreatePrefab("sfx_ridingcrop_slap", template, CropAssets.SlapClip, ModSettings.SlapVolume.Value, SoundGain, true);
        }

        // Slap clip trimmed of its silent lead-in and normalised close to full scale.
        private static AudioClip PrepareClip(AudioClip source)
        {
            try
            {
                // LoadAudioData makes the samples readable, and GetData then fills the buffer
                // interleaved, frames * channels floats from frame 0.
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
                // A peak under 0.0001 counts as silence; this check also keeps NormalizeGain from
                // dividing by zero.
                if (peak < 0.0001f)
                {
                    ModLog.Warn("CropSounds: slap clip '" + source.name + "' is silent; using it unchanged.");
                    return source;
                }

                int onset = SoundMath.OnsetFrame(data, channels, peak, SoundMath.OnsetFraction);
                int startFrame = SoundMath.StartFrame(onset, source.frequency);
                float gain = SoundMath.NormalizeGain(peak);
                // Onset, start and gain all come from this one buffer, so startFrame never lies
                // beyond its end. At 48000 Hz, a clip with peak 0.49 and its first loud frame at
                // 2400 is cut from frame 2160 and doubled.
                float[] outData = SoundMath.TrimAndNormalize(data, channels, source.frequency, startFrame, gain);

                int outFrames = outData.Length / channels;
                // A new clip is built instead of writing into the source, so the source clip keeps
                // its samples. HideAndDontSave keeps the new clip out of the hierarchy and from
                // being unloaded with a scene.
                AudioClip prepared = AudioClip.Create(source.name + "_prepared", outFrames, channels, source.frequency, false);
                prepared.SetData(outData, 0);
                prepared.hideFlags = HideFlags.HideAndDontSave;
                ModLog.Verbose("CropSounds: slap clip '" + source.name + "': peak " + peak.ToString("0.000") + ", amplified x" + gain.ToString("0.00") +
                    ", removed " + (startFrame * 1000f / source.frequency).ToString("0") + " ms of lead-in.");
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.PrepareClip: returns " + prepared + " (line 148)");
                return prepared;
            }
            catch (Exception e)
            {
                // Any failure while reading or building returns the source, so the slap falls back
                // to its unprocessed clip instead of going silent.
                ModLog.Warn("CropSounds: slap clip could not be prepared (" + e.Message + "); using it unchanged.");
                return source;
            }
        }

        private static AudioClip ApplyGain(AudioClip source, float gain, string label)
        {
            // A null clip, or a gain within 0.001 of 1, returns the same clip object. CreatePrefab
            // compares references to learn whether a new clip was made.
            if (source == null || Mathf.Abs(gain - 1f) < 0.001f)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.ApplyGain: returns " + source + " (line 162)");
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

                // Rewrites data in place; the source clip is only read.
                SoundMath.ApplyGain(data, gain, out float peakBefore, out float peakAfter, out int limited);

                // Same length, channel count and rate as the source, only louder. The _gain suffix
                // marks the boosted copy in the prefab log.
                AudioClip boosted = AudioClip.Create(source.name + "_gain", frames, channels, source.frequency, false);
                boosted.SetData(data, 0);
                boosted.hideFlags = HideFlags.HideAndDontSave;
                ModLog.Verbose("CropSounds: " + label + ": gain x" + gain.ToString("0.##") + " applied, peak " + peakBefore.ToString("0.000") + " -> " + peakAfter.ToString("0.000") +
                    (limited > 0 ? ", soft limiter touched " + limited + " samples." : ", no limiting needed."));
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.ApplyGain: returns " + boosted + " (line 187)");
                return boosted;
            }
            catch (Exception e)
            {
                ModLog.Warn("CropSounds: " + label + ": the gain could not be applied (" + e.Message + "); using the clip unchanged.");
                return source;
            }
        }

        private static GameObject CreatePrefab(string prefabName, GameObject template, AudioClip clip, float volume, float gain, bool critical)
        {
            // Null here means the clone failed, and the matching sound is then left off the items.
            GameObject prefab = KyPrefabs.Clone(prefabName, template);
            if (prefab == null)
            {
                ModLog.Warn("CropSounds: could not create sound prefab '" + prefabName + "'.");
                return null;
            }

            AudioClip original = clip;
            // Normalising applies to the slap only and follows the setting. PrepareClip returns
            // its input when it cannot read or process the clip.
            if (critical && ModSettings.SlapNormalize.Value) clip = PrepareClip(clip);

            // The gain applies to every clip; an intermediate prepared clip is destroyed once a
            // gained copy replaces it.
            AudioClip prepared = clip;
            clip = ApplyGain(clip, gain, prefabName);
            // Three clip objects can be in play: original from CropAssets, prepared from
            // PrepareClip and clip from ApplyGain. prepared is destroyed only when PrepareClip
            // made a new clip and ApplyGain then made another from it. If either step returned its
            // input, the clip still in use is kept and the asset itself is never destroyed.
            if (prepared != original && clip != prepared) UnityEngine.Object.Destroy(prepared);

            // Passing true includes inactive children, so every ZSFX copied from the template
            // plays the crop clip.
            ZSFX[] zsfx = prefab.GetComponentsInChildren<ZSFX>(true);
            foreach (ZSFX sfx in zsfx)
            {
                sfx.m_audioClips = new AudioClip[] { clip };
                // Equal minimum and maximum volume make every play use the volume from the
                // settings, with no random spread.
                sfx.m_minVol = volume;
                sfx.m_maxVol = volume;
                // The hash is derived from the new prefab's name, so each crop prefab gets its own
                // value instead of the template's.
                sfx.m_hash = global::StringExtensionMethods.GetStableHashCode(prefabName);
                if (critical)
                {
                    // The slap plays at once, without a concurrency cap, delay or fade-in.
                    sfx.m_maxConcurrentSources = 0;
                    sfx.m_minDelay = 0f;
                    sfx.m_maxDelay = 0f;
                    sfx.m_fadeInDuration = 0f;
                    sfx.m_fadeOutOnAwake = false;
                }
            }
            foreach (AudioSource source in prefab.GetComponentsInChildren<AudioSource>(true))
            {
                source.clip = clip;
                if (critical)
                {
                    // Highest priority, so the slap keeps a voice when many sounds play.
                    source.priority = 0;
                    source.spatialBlend = 0f; // plays as a 2D sound
                    source.loop = false;
                }
            }

            // Every spawned copy of the prefab carries the probe, which reports only when the
            // debug log is on.
            RidingCropSoundProbe probe = prefab.AddComponent<RidingCropSoundProbe>();
            probe.Label = prefabName;

            KyPrefabs.Add(prefab);
            ModLog.Verbose("CropSounds: sound prefab '" + prefabName + "' created (" + zsfx.Length + " ZSFX, clip '" + clip.name + "', " + clip.length.ToString("0.00") + "s).");
            return prefab;
        }

        // The vanilla prefab to copy: a regular sfx_* prefab behind one of the item's effects.
        private static GameObject FindTemplate(ItemDrop.ItemData.SharedData shared)
        {
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.FindTemplate(shared=" + shared + ")");
            List<GameObject> candidates = new List<GameObject>();
            // Searches trigger, start, hit and terrain-hit effects in that order, keeping only
            // entries whose prefab has a ZSFX on its root.
            foreach (EffectList list in new[] { shared.m_triggerEffect, shared.m_startEffect, shared.m_hitEffect, shared.m_hitTerrainEffect })
            {
                if (list == null || list.m_effectPrefabs == null) continue;
                foreach (EffectList.EffectData data in list.m_effectPrefabs)
                {
                    if (data != null && data.m_prefab != null && IsSound(data.m_prefab))
                        candidates.Add(data.m_prefab);
                }
            }

            // First candidate whose name begins with sfx_, ignoring case: candidates custom_hit
            // and sfx_club_swing give sfx_club_swing.
            GameObject regular = candidates.FirstOrDefault(c => c.name.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase));
            if (regular != null)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.FindTemplate: returns " + regular + " (line 288)");
                return regular;
            }

            // None of the item's effects had a regular sound prefab: fall back to a known one.
            foreach (string fallback in new[] { "sfx_club_hit", "sfx_sword_hit", "sfx_sword_swing", "sfx_club_swing" })
            {
                GameObject prefab = KyPrefabs.Get(fallback);
                if (prefab != null && IsSound(prefab))
                {
                    if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.FindTemplate: returns " + prefab + " (line 296)");
                    return prefab;
                }
            }

            // Last resort: any sound prefab from the item, whatever its name. When the item has
            // none this is null, which Prepare treats as no template.
            GameObject first = candidates.FirstOrDefault();
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.FindTemplate: returns " + first + " (line 300)");
            return first;
        }

        private static bool IsSound(GameObject prefab)
        {
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.IsSound(prefab=" + prefab + ")");
            // Only the root GameObject is checked, so a prefab whose ZSFX sits on a child does not
            // count as a sound here.
            bool isSound = prefab != null && prefab.GetComponent<ZSFX>() != null;
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.IsSound: returns " + isSound + " (line 307)");
            return isSound;
        }

        private static bool HasSound(EffectList list)
        {
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.HasSound(list=" + list + ")");
            // False for a null list or array; one sound entry is enough to make it true.
            return list != null && list.m_effectPrefabs != null && list.m_effectPrefabs.Any(e => e != null && e.m_prefab != null && IsSound(e.m_prefab));
        }

        private static EffectList WithoutSounds(EffectList list)
        {
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.WithoutSounds(list=" + list + ")");
            // Returns a fresh EffectList even for null input. Null entries are dropped, while
            // entries with a null prefab are kept because they are not sounds.
            List<EffectList.EffectData> kept = list == null || list.m_effectPrefabs == null ? new List<EffectList.EffectData>() :
                list.m_effectPrefabs.Where(e => e != null && (e.m_prefab == null || !IsSound(e.m_prefab))).ToList();
            EffectList result = new EffectList { m_effectPrefabs = kept.ToArray() };
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.WithoutSounds: returns " + result + " (line 323)");
            return result;
        }

        private static EffectList With(EffectList list, GameObject prefab)
        {
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.With(list=" + list + ", prefab=" + prefab + ")");
            // Copies the non-null entries into a new array and appends the prefab last, so the
            // incoming EffectList object is not changed. Calling this twice on the same list adds
            // the prefab twice.
            List<EffectList.EffectData> effects = list == null || list.m_effectPrefabs == null ? new List<EffectList.EffectData>() :
                list.m_effectPrefabs.Where(e => e != null).ToList();
            effects.Add(new EffectList.EffectData { m_prefab = prefab, m_enabled = true, m_variant = -1 });
            EffectList result = new EffectList { m_effectPrefabs = effects.ToArray() };
            if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.With: returns " + result + " (line 334)");
            return result;
        }

        private static void LogEffects(string label, EffectList list)
        {
            if (!ModSettings.DebugOn)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("CropSounds.LogEffects: returns (line 341) - inputs (label=" + label + ", list=" + list + ")");
                return;
            }
            // Sound prefabs are tagged [sound], and entries without a prefab show as null.
            string names = list == null || list.m_effectPrefabs == null ? "(none)" :
                string.Join(", ", list.m_effectPrefabs.Where(e => e != null).Select(e => (e.m_prefab != null ? e.m_prefab.name : "null") + (e.m_prefab != null && IsSound(e.m_prefab) ? "[sound]" : "")).ToArray());
            ModLog.Verbose("CropSounds: Club " + label + ": " + names);
        }
    }

    // Logs a crop sound's spawn and its AudioSource state one frame later (debug log only).
    public class RidingCropSoundProbe : MonoBehaviour
    {
        public string Label = "sound";

        /// <summary>
        /// Runs each time a spawned instance is enabled, so every play of the sound is logged with
        /// the frame it appeared on.
        /// </summary>
        private void OnEnable()
        {
            if (!ModSettings.DebugOn)
            {
                if (RuleLog.IsOn()) ModLog.Verbose("RidingCropSoundProbe.OnEnable: returns because the debug log is off (DebugOn=" + ModSettings.DebugOn + ", label=" + Label + ") (line 22)");
                return;
            }
            ModLog.Verbose("[sound] frame " + Time.frameCount + ": '" + Label + "' spawned at " + transform.position + ".");
            StartCoroutine(ReportNextFrame());
        }

        private IEnumerator ReportNextFrame()
        {
            // The spawn frame is captured before the yield, so the later report names the frame
            // the sound appeared in rather than the frame it was inspected in.
            int frame = Time.frameCount;
            // yield return null resumes on the next frame, so the AudioSource state read below is
            // the state one frame after spawning.
            yield return null;

            AudioSource source = GetComponentInChildren<AudioSource>();
            if (source == null)
            {
                ModLog.Verbose("[sound] frame " + frame + ": '" + Label + "' has no AudioSource.");
                yield break;
            }

            ModLog.Verbose("[sound] frame " + frame + ": '" + Label + "' one frame later playing=" + source.isPlaying +
                ", volume=" + source.volume.ToString("0.##") + ", clip=" + (source.clip != null ? source.clip.name : "none") +
                ", mute=" + source.mute + ", priority=" + source.priority + ", spatialBlend=" + source.spatialBlend.ToString("0.##") +
                ", listener volume=" + AudioListener.volume.ToString("0.##") + ".");
        }
    }
}
