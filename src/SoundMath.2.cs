using System;

namespace RidingCrop
{
    /// <summary>
    /// Pure sample arithmetic for the riding crop sounds: no Unity types, no file name, no indexing into
    /// the Club's clips.
    /// </summary>
    internal static class SoundMath
    {
        /// <summary>Peaks this close to full scale pass through untouched: only what would clip is reshaped.</summary>
        internal const float LimiterKnee = 0.7f;

        /// <summary>
        /// Fraction of the peak that counts as the strike itself rather than audible silence.
        /// </summary>
        internal const float OnsetFraction = 0.1f;

        /// <summary>Largest absolute sample in the buffer, 0 for an empty one.</summary>
        internal static float Peak(float[] data)
        {
            float peak = 0f;
            for (int i = 0; i < data.Length; i++)
            {
                float magnitude = Math.Abs(data[i]);
                if (magnitude > peak)
                {
                    peak = magnitude;
                }
            }

            return peak;
        }

        /// <summary>
        /// Index of the first frame at which any channel reaches <paramref name="fraction" />×peak, 0 for an
        /// empty buffer. Scanning every channel, not channel 0, keeps a strike that reached
        /// only the right channel from being cut away as leading silence.
        /// </summary>
        internal static int OnsetFrame(float[] data, int channels, float peak, float fraction)
        {
            float threshold = fraction * peak;
            for (int i = 0; i < data.Length; i++)
            {
                if (Math.Abs(data[i]) >= threshold)
                {
                    return i / channels;
                }
            }

            return 0;
        }

        /// <summary>
        /// Where to cut, given the onset frame: a 5 ms lead-in before the strike, read off the clip's own
        /// sample rate so the check behaves the same at any rate, and clamped at the start of the data.
        /// </summary>
        internal static int StartFrame(int onsetFrame, int frequency)
        {
            return Math.Max(0, onsetFrame - frequency / 200);
        }

        /// <summary>
        /// Gain that brings the peak up to 0.98. Clips already past 0.98 get 1
        /// back rather than less, so nothing is pulled down to equal volume.
        /// </summary>
        internal static float NormalizeGain(float peak)
        {
            return Math.Max(1f, 0.98f / peak);
        }

        /// <summary>
        /// The cut: <paramref name="startFrame" /> through the end of the data, 3 ms faded in from nothing at
        /// the cut so the first sample is not a step, and <paramref name="gain" /> applied with each sample
        /// clipped to ±1 so the scaling cannot overshoot. Returns a new buffer, exactly as
        /// long as the kept part.
        /// </summary>
        internal static float[] TrimAndNormalize(float[] data, int channels, int frequency, int startFrame, float gain)
        {
            int totalFrames = data.Length / channels;
            int fadeFrames = Math.Max(1, frequency * 3 / 1000);
            int keptFrames = totalFrames - startFrame;
            var trimmed = new float[keptFrames * channels];
            for (int f = 0; f < keptFrames; f++)
            {
                float fade = f < fadeFrames ? (float)f / fadeFrames : 1f;
                for (int c = 0; c < channels; c++)
                {
                    float sample = data[(startFrame + f) * channels + c] * gain * fade;
                    trimmed[f * channels + c] = Math.Max(-1f, Math.Min(1f, sample));
                }
            }

            return trimmed;
        }

        /// <summary>
        /// Applies <paramref name="gain" /> in place, soft-limiting every sample that would pass the knee, and
        /// reports the peaks before and after and how many samples were limited.
        /// </summary>
        internal static void ApplyGain(float[] data, float gain, out float peakBefore, out float peakAfter, out int limited)
        {
            peakBefore = 0f;
            peakAfter = 0f;
            limited = 0;
            for (int i = 0; i < data.Length; i++)
            {
                float magnitude = Math.Abs(data[i]);
                if (magnitude > peakBefore)
                {
                    peakBefore = magnitude;
                }

                float amplified = magnitude * gain;
                if (amplified > LimiterKnee)
                {
                    limited++;
                    amplified = SoftLimit(amplified);
                }

                if (amplified > peakAfter)
                {
                    peakAfter = amplified;
                }

                data[i] = data[i] < 0f ? -amplified : amplified;
            }
        }

        /// <summary>
        /// Gain curve: the identity below the knee, then a tanh ceiling that tops out exactly at full scale.
        /// </summary>
        internal static float SoftLimit(float amplified)
        {
            if (amplified <= LimiterKnee)
            {
                return amplified;
            }

            const float limiterRange = 0.3f;
            return LimiterKnee + limiterRange * (float)Math.Tanh((amplified - LimiterKnee) / limiterRange);
        }
    }
}
