// The rules, branches and error paths that the jobs rest on, grouped by part.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace RidingCrop.Tests
{
    public class BalanceRules
    {
        [Fact]
        public void Tiers_grow_from_the_base_values_and_quality_adds_a_flat_step()
        {
            // The expected blunt values fit 20 × 1.4 per tier: 20 × 1.96 = 39.2 at tier 2 and 20 ×
            // 7.5295 ≈ 150.59 at tier 6. Values are rounded to two places first, since repeated
            // float products are not exact.
            Assert.Equal(new[] { 20f, 39.2f, 150.59f }, new[] { CropBalance.Blunt(0), CropBalance.Blunt(2), CropBalance.Blunt(6) }.Select(v => (float)Math.Round(v, 2)));
            Assert.Equal(15.625f, CropBalance.BleedPerSecond(2), 4);
            Assert.Equal(500f, CropBalance.Durability(6));
            // At quality 4 the blunt value is 38, which is 18 above the tier-0 base of 20.
            Assert.Equal(38f, CropBalance.BluntAtQuality(0, 4));
            Assert.Equal(0.6f, CropBalance.StaggerMultiplier(0), 4);
            Assert.Equal(new[] { 100f, 14f, 39f, 30f }, new[] { CropBalance.Knockback(4), CropBalance.Stamina(4), CropBalance.BlockArmor(4), CropBalance.BlockForce(4) });
            // Tiers is one past the last valid index, and Stagger does not clamp, so asking for
            // that tier throws.
            Assert.Throws<IndexOutOfRangeException>(() => CropBalance.Stagger(CropBalance.Tiers));
        }

        [Fact]
        public void An_upgrade_costs_half_the_craft_amount_rounded_up_and_at_least_one()
        {
            // Half of 10 is 5, and half of 5 rounds up from 2.5 to 3. A zero craft amount still
            // costs one to upgrade.
            Assert.Equal(new[] { 5, 3, 1 }, new[] { 10, 5, 0 }.Select(a => new CropIngredient("Wood", a).UpgradeAmount));
        }
    }

    public class SoundMathRules
    {
        [Fact]
        public void The_onset_is_the_first_frame_at_a_tenth_of_the_peak_and_the_cut_keeps_5_ms_before_it()
        {
            // The samples are interleaved as two channels, so the buffer holds five frames. The
            // threshold is a tenth of the 0.5 peak, which is 0.05. Frame 0's 0.01 is below it, and
            // the -0.5 at sample 7 puts the onset at frame 3.
            float[] stereo = { 0f, 0.01f, 0f, 0f, 0f, 0f, 0f, -0.5f, 0.2f, 0.1f };
            // The peak is taken by magnitude, so the negative sample counts.
            Assert.Equal(0.5f, SoundMath.Peak(stereo));
            Assert.Equal(3, SoundMath.OnsetFrame(stereo, 2, 0.5f, SoundMath.OnsetFraction));
            // A silent buffer has no frame over the threshold and falls back to frame 0.
            Assert.Equal(0, SoundMath.OnsetFrame(new float[4], 2, 0.5f, SoundMath.OnsetFraction));
            // 5 ms at 48000 Hz is 240 frames, so 1000 gives 760. For 100 the result would be
            // negative and is clamped to 0.
            Assert.Equal(new[] { 760, 0 }, new[] { SoundMath.StartFrame(1000, 48000), SoundMath.StartFrame(100, 48000) });
        }

        [Fact]
        public void Normalising_never_turns_down_and_the_trim_fades_in_and_clamps()
        {
            // A quiet peak of 0.49 is raised by a gain of 2. A full peak gets exactly 1, not less.
            Assert.Equal(new[] { 2f, 1f }, new[] { SoundMath.NormalizeGain(0.49f), SoundMath.NormalizeGain(1f) });
            // The arguments are one channel, 1000 Hz, start at sample 4 and gain 2. The 9s before
            // the start are dropped, and six samples remain.
            float[] cut = SoundMath.TrimAndNormalize(new[] { 9f, 9f, 9f, 9f, 0.3f, 0.3f, 0.3f, 0.6f, -0.6f, 0.3f }, 1, 1000, 4, 2f);
            // Doubled, the kept samples are 0.6, 0.6, 0.6, 1.2, -1.2, 0.6. The first three are
            // scaled by 0, 1/3 and 2/3, giving 0, 0.2 and 0.4. The ±1.2 pair is then clamped to
            // ±1.
            Assert.Equal(new[] { 0f, 0.2f, 0.4f, 1f, -1f, 0.6f }, cut.Select(v => (float)Math.Round(v, 4)));
        }

        [Fact]
        public void The_gain_bends_samples_above_the_knee_toward_one_and_keeps_their_sign()
        {
            // 0.7 comes back unchanged, so it is at or below the knee.
            Assert.Equal(0.7f, SoundMath.SoftLimit(0.7f));
            Assert.Equal(0.9285f, SoundMath.SoftLimit(1f), 4);
            float[] data = { -0.6f, 0.2f };
            // -0.6 × 1.5 = -0.9 is above the knee and bends to -0.8748 with its sign kept. 0.2 ×
            // 1.5 = 0.3 passes through.
            SoundMath.ApplyGain(data, 1.5f, out float before, out float after, out int limited);
            Assert.Equal(new[] { -0.8748f, 0.3f }, data.Select(v => (float)Math.Round(v, 4)));
            // The outputs report the peak before the gain (0.6), the peak after it (0.8748), and
            // one limited sample.
            Assert.Equal(new[] { 0.6f, 0.8748f, 1f }, new[] { before, (float)Math.Round(after, 4), limited });
        }
    }

    public class SettingsRules
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the game is started before every test in
        /// this class.
        /// </summary>
        public SettingsRules() { Game.Start(); }

        // Binds the mod's entries to a file of their own, then back to the game's.
        private static ConfigFile Bind(string text)
        {
            // Each call gets its own temporary directory, so tests never share a config file.
            string path = Path.Combine(Directory.CreateTempSubdirectory("ridingcrop-cfg").FullName, "old.cfg");
            File.WriteAllText(path, text);
            var config = new ConfigFile(path, true);
            ModSettings.Bind(config);
            return config;
        }

        [Fact]
        public void An_old_key_that_does_not_parse_is_passed_over_and_no_old_key_means_on()
        {
            // ModSettings entries are static, so the binding in use is saved here and restored in
            // the finally block. Without that, later tests would read from the temporary file.
            ConfigFile original = ModSettings.EnableMod.ConfigFile;
            try
            {
                Bind("[General]\nEnable mod = maybe\nEnableAll = false\n[Sound]\nEnable = off\n");
                // Neither "maybe" nor "off" parses as a boolean, and both leave their setting at
                // its default of true. CropsEnable has no old key at all and also stays true.
                Assert.Equal(new[] { false, true, true }, new[] { ModSettings.EnableMod.Value, ModSettings.CropsEnable.Value, ModSettings.SoundEnable.Value });
            }
            finally { ModSettings.Bind(original); }
        }

        [Fact]
        public void The_migration_drops_an_old_key_that_does_not_parse_and_saves_only_when_it_dropped_one()
        {
            ConfigFile original = ModSettings.EnableMod.ConfigFile;
            try
            {
                ConfigFile config = Bind("[General]\nEnable Mod = false\nEnabled = yes\n");
                ConfigMigration.Run(config);
                Assert.False(ModSettings.EnableMod.Value);
                // "Enabled = yes" does not parse, so the migration removes it and writes the file.
                Assert.DoesNotContain("Enabled", File.ReadAllText(config.ConfigFilePath));

                // The appended marker only survives if the second run leaves the file unwritten,
                // because nothing is left to drop.
                File.AppendAllText(config.ConfigFilePath, "# not saved again\n");
                ConfigMigration.Run(config);
                Assert.EndsWith("# not saved again\n", File.ReadAllText(config.ConfigFilePath));
            }
            finally { ModSettings.Bind(original); }
        }
    }

    public class BleedRules
    {
        public BleedRules() { Game.Start(); }

        [Fact]
        public void A_hit_while_bleeding_is_ignored_and_a_second_crops_bleed_does_not_stack()
        {
            Character boar = new GameObject("Boar").AddComponent<Character>();
            // The first hit starts a bleed. The hit two seconds later lands while it is still
            // running.
            Game.Hit(boar, "RidingCrop");
            Game.Frames(2f);
            Game.Hit(boar, "RidingCrop");
            // A null result means the V5 crop's hit was ignored during the running bleed.
            Assert.Null(Game.Hit(boar, "RidingCrop_V5"));
            Game.Frames(4f);
            // After six seconds only one bleed's 50 has been taken, so the second hit did not
            // stack.
            Assert.Equal(50f, boar.GetHealth(), 3);
        }

        [Fact]
        public void A_hit_after_the_last_tick_restarts_the_bleed()
        {
            Character boar = new GameObject("Boar").AddComponent<Character>();
            Game.Hit(boar, "RidingCrop");
            // By 5.2 s the first bleed has finished and taken 50.
            Game.Frames(5.2f);
            Assert.Equal(50f, boar.GetHealth(), 3);
            Game.Hit(boar, "RidingCrop");
            Game.Frames(5.2f);
            // The hit after the last tick starts a new bleed, which takes the remaining 50.
            Assert.Equal(0f, boar.GetHealth(), 3);
        }
    }

    public class CropSoundsRules
    {
        public CropSoundsRules() { Game.Start(); }

        private static EffectList List(params string[] prefabs)
        {
            // The prefabs are looked up through ZNetScene.instance, so this helper only works
            // after the constructor's Game.Start.
            return new EffectList { m_effectPrefabs = prefabs.Select(p => new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab(p) }).ToArray() };
        }

        private static string[] Names(EffectList list) { return list.m_effectPrefabs.Select(e => e.m_prefab.name).ToArray(); }

        [Fact]
        public void The_whoosh_goes_on_each_swing_list_that_had_a_sound_and_on_the_trigger_when_none_had()
        {
            string[] whoosh = { "sfx_ridingcrop_whoosh" };
            var startOnly = new ItemDrop.ItemData.SharedData { m_startEffect = List("sfx_club_swing"), m_triggerEffect = List("vfx_clubhit") };
            var both = new ItemDrop.ItemData.SharedData { m_startEffect = List("sfx_club_swing"), m_triggerEffect = List("sfx_club_swing") };
            var none = new ItemDrop.ItemData.SharedData { m_startEffect = List(), m_triggerEffect = List("vfx_clubhit") };
            foreach (var shared in new[] { startOnly, both, none }) CropSounds.Apply(shared);
            Assert.Equal(new[] { whoosh, new[] { "vfx_clubhit" } }, new[] { Names(startOnly.m_startEffect), Names(startOnly.m_triggerEffect) });
            Assert.Equal(new[] { whoosh, whoosh }, new[] { Names(both.m_startEffect), Names(both.m_triggerEffect) });
            // When no swing list had a sound, the start list stays empty. The whoosh is appended
            // after the trigger's visual effect instead.
            Assert.Equal(new[] { new string[0], new[] { "vfx_clubhit", "sfx_ridingcrop_whoosh" } }, new[] { Names(none.m_startEffect), Names(none.m_triggerEffect) });
        }

        [Fact]
        public void Without_ReplaceVanillaSounds_the_Clubs_sounds_stay_beside_the_crops()
        {
            // ReplaceVanillaSounds is shared static state, so the finally block resets it to true
            // for the other tests.
            ModSettings.ReplaceVanillaSounds.Value = false;
            try
            {
                var shared = new ItemDrop.ItemData.SharedData { m_triggerEffect = List("sfx_club_swing"), m_hitEffect = List("vfx_clubhit", "sfx_club_hit"), m_hitTerrainEffect = List("sfx_club_hit") };
                CropSounds.Apply(shared);
                Assert.Equal(new[] { "sfx_club_swing", "sfx_ridingcrop_whoosh" }, Names(shared.m_triggerEffect));
                Assert.Equal(new[] { "vfx_clubhit", "sfx_club_hit", "sfx_ridingcrop_slap" }, Names(shared.m_hitEffect));
                Assert.Equal(new[] { "sfx_club_hit", "sfx_ridingcrop_slap" }, Names(shared.m_hitTerrainEffect));
            }
            finally { ModSettings.ReplaceVanillaSounds.Value = true; }
        }
    }

    public class BundleRules
    {
        [Fact]
        public void A_missing_bundle_is_reported_and_loads_nothing()
        {
            Game.Start();
            string bundle = Path.Combine(AppContext.BaseDirectory, CropAssets.BundleName);
            File.Move(bundle, bundle + ".away");
            // The bundle is moved back in the finally block, so a failed assertion cannot leave it
            // missing for later tests.
            try { Assert.False(CropAssets.Load()); }
            finally { File.Move(bundle + ".away", bundle); }
            Assert.Contains("[Error:RidingCrop] CropAssets: asset bundle not found (not embedded, not at " + bundle + ")", Game.Log.ToString());
        }

        [Fact]
        public void A_bundle_without_a_crops_texture_leaves_that_crop_out()
        {
            // A fresh process, the example host, since the crops are added once per process.
            string dir = Directory.CreateTempSubdirectory("ridingcrop-host").FullName;
            // The example host is copied with the whole test output directory, so the host runs
            // against a bundle of its own.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            TestBundle.Write(Path.Combine(dir, CropAssets.BundleName), "crop_Albedo_V4");
            var start = new ProcessStartInfo("dotnet", "Example.dll") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardInput = true };
            using (Process host = Process.Start(start))
            {
                // Closing the host's input gives it end-of-input, so it cannot block waiting to
                // read.
                host.StandardInput.Close();
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // stall the child while this process waits.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Contains("[Error:RidingCrop] CropAssets: texture 'crop_Albedo_V4' for 'RidingCrop_V4' is MISSING", output);
                // Six of the seven crops are registered because only V4's texture is missing, as
                // the line before shows.
                Assert.Contains("[Error:RidingCrop] CropItems: Riding Crop family INCOMPLETE: only 6 of 7 item(s) registered.", output);
                Assert.Contains("ridingcrop.crops() = 6", output);
            }
        }
    }
}
