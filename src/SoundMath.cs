/*
 * Turns raw clip samples into the numbers and buffers the crop's sounds need. Peak finds the
 * loudest absolute sample, and OnsetFrame finds the first frame that reaches a tenth of it.
 * StartFrame backs that frame off by 5 ms, then NormalizeGain and TrimAndNormalize cut the slap
 * there and raise it. ApplyGain and SoftLimit boost any clip while bending loud samples toward 1.
 * Every method works on flat interleaved arrays where frame f, channel c sits at index f *
 * channels + c, and only ApplyGain changes its input in place.
 */
using System;
using KydlCore.Common;
using RidingCrop.Core;

namespace RidingCrop
{
    // Sound maths for the crop's clips: peak, onset, lead-in trim, normalisation and the soft
    // limiter. Kept free of Unity.
    internal static class SoundMath
    {
        /// <summary>
        /// Amplitude above which SoftLimit starts compressing; samples at or below 0.7 pass through
        /// unchanged.
        /// </summary>
        internal const float LimiterKnee = 0.7f;

        // An absolute threshold makes the answer depend on the recording level; a tenth of
        // the file's own peak is the same hit in every file.
        internal const float OnsetFraction = 0.1f;

        /// <summary>
        /// Largest absolute sample over all channels. An empty array gives 0, and callers screen
        /// that before dividing by it.
        /// </summary>
        internal static float Peak(float[] data)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.Peak(data={0})", data));
            float peak = 0f;
            for (int i = 0; i < data.Length; ++i)
            {
                float v = Math.Abs(data[i]);
                if (v > peak) peak = v;
            }
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.Peak: returns {0} (line 32)", peak));
            return peak;
        }

        /// <summary>
        /// Scans samples in interleaved order and turns the first index at or above fraction * peak
        /// into a frame by integer division, so in stereo index 7 is frame 3. It returns 0 only
        /// when no sample qualifies, as with empty data.
        /// </summary>
        internal static int OnsetFrame(float[] data, int channels, float peak, float fraction)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.OnsetFrame(data={0}, channels={1}, peak={2}, fraction={3})", data, channels, peak, fraction));
            float threshold = fraction * peak;
            for (int i = 0; i < data.Length; ++i)
            {
                if (Math.Abs(data[i]) >= threshold)
                {
                    int frame = i / channels;
                    if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.OnsetFrame: returns {0} (line 49)", frame));
                    return frame;
                }
            }
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.OnsetFrame: returns 0 (line 53) - inputs (data={0}, channels={1}, peak={2}, fraction={3})", data, channels, peak, fraction));
            return 0;
        }

        internal static int StartFrame(int onsetFrame, int frequency)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.StartFrame(onsetFrame={0}, frequency={1})", onsetFrame, frequency));
            // Backs up frequency / 200 frames, which is 5 ms, and stops at 0. At 48000 Hz an onset
            // at frame 1000 gives 760, and an onset at frame 100 gives 0.
            int start = Math.Max(0, onsetFrame - frequency / 200);
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.StartFrame: returns {0} (line 60)", start));
            return start;
        }

        internal static float NormalizeGain(float peak)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.NormalizeGain(peak={0})", peak));
            // Gain that brings the peak to 0.98, never below 1, so a loud clip is not turned down:
            // peak 0.49 gives 2.0 and peak 1.0 gives 1. A zero peak would divide by zero, so
            // callers screen silent clips first.
            float gain = Math.Max(1f, 0.98f / peak);
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.NormalizeGain: returns {0} (line 67)", gain));
            return gain;
        }

        // Drops the frames before startFrame, scales by the gain, fades in over 3 ms and
        // clamps every sample to [-1, 1].
        internal static float[] TrimAndNormalize(float[] data, int channels, int frequency, int startFrame, float gain)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.TrimAndNormalize(data={0}, channels={1}, frequency={2}, startFrame={3}, gain={4})", data, channels, frequency, startFrame, gain));
            int frames = data.Length / channels;
            // Fade-in of 3 ms, at least one frame: 44100 Hz gives 132 frames, and output frame 66
            // is scaled by 0.5. The ramp starts at 0, so the first output frame is silent and the
            // cut does not start abruptly.
            int fadeFrames = Math.Max(1, frequency * 3 / 1000);
            // startFrame must not exceed the frame count. When StartFrame's result comes from this
            // same data it never does, because it is at most the onset frame.
            int outFrames = frames - startFrame;
            float[] outData = new float[outFrames * channels];

            for (int i = 0; i < outFrames; ++i)
            {
                float fade = i < fadeFrames ? (float)i / fadeFrames : 1f;
                for (int c = 0; c < channels; ++c)
                {
                    float v = data[(startFrame + i) * channels + c] * gain * fade;
                    outData[i * channels + c] = Math.Max(-1f, Math.Min(1f, v));
                }
            }

            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.TrimAndNormalize: returns {0} (line 95)", outData));
            return outData;
        }

        internal static float SoftLimit(float amplified)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.SoftLimit(amplified={0})", amplified));
            if (amplified <= LimiterKnee)
            {
                if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.SoftLimit: returns {0} (line 107)", amplified));
                return amplified;
            }
            float overshoot = 0.3f;
            // Above the knee the excess passes through tanh scaled by 0.3, so the output rises
            // smoothly toward 1.0 without reaching it. An input of 1.0 becomes 0.7 + 0.3 *
            // tanh(1), about 0.93, and 2.0 becomes about 0.9999.
            float limited = LimiterKnee + overshoot * (float)Math.Tanh((amplified - LimiterKnee) / overshoot);
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.SoftLimit: returns {0} (line 111)", limited));
            return limited;
        }

        // Levels a clip at the requested gain, soft-limiting every sample above the knee.
        internal static void ApplyGain(float[] data, float gain, out float peakBefore, out float peakAfter, out int limited)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SoundMath.ApplyGain(data={0}, gain={1})", data, gain));
            // peakBefore is measured on the input and peakAfter after limiting, so the logged pair
            // shows how far the limiter held the boosted peak below 1.
            peakBefore = 0f;
            peakAfter = 0f;
            limited = 0;

            for (int i = 0; i < data.Length; ++i)
            {
                float v = Math.Abs(data[i]);
                if (v > peakBefore) peakBefore = v;

                // Works on the magnitude and restores the sign at the end, so negative samples are
                // limited the same way. With gain 1.5 a sample of -0.6 becomes -0.9, is limited to
                // about -0.87, and counts once in limited.
                float x = v * gain;
                if (x > LimiterKnee)
                {
                    limited++;
                    x = SoftLimit(x);
                }
                if (x > peakAfter) peakAfter = x;

                data[i] = data[i] < 0f ? -x : x;
            }
        }
    }
}
