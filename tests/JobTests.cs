// One test a job of the mod, through the started game, in the order of their names.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using KydlCore.Common;
using KydlCore.Features.Diagnostics.Contracts;
using RidingCrop.Bootstrap;
using RidingCrop.Core;
using UnityEngine;
using Xunit;

namespace RidingCrop.Tests
{
    /// <summary>
    /// Sorting the method names ordinally runs Job01 to Job11 in turn. The two-digit numbers keep
    /// Job10 and Job11 after Job09, so the shutdown in Job10 follows every test that needs the
    /// running mod.
    /// </summary>
    [TestCaseOrderer("RidingCrop.Tests.ByName", "RidingCrop.Tests")]
    public class JobTests
    {
        /// <summary>
        /// EffectList has a single Create, so the lookup by name is unambiguous. Job01 and Job10
        /// ask Harmony who patches this method, to see the mod's patch come and go.
        /// </summary>
        private static readonly MethodInfo Create = typeof(EffectList).GetMethod(nameof(EffectList.Create));

        /// <summary>
        /// xUnit builds a new JobTests for each test, but Game.Start returns at once when the
        /// loader exists, so every test shares the game started by the first.
        /// </summary>
        public JobTests() { Game.Start(); }

        private static void Edit(string from, string to)
        {
            string text = File.ReadAllText(Game.ConfigPath);
            // Checking first means a missing key fails here, instead of writing an unchanged file
            // and testing nothing.
            Assert.Contains(from, text);
            // Replace changes every match, so callers pass text that occurs once in the file.
            File.WriteAllText(Game.ConfigPath, text.Replace(from, to));
            // Math.Round(0.1 / 0.05) gives two frames, the time the mod gets to notice the new
            // file before the caller's asserts.
            Game.Frames(0.1f);
        }

        [Fact]
        public void Job01_the_loader_starts_the_mod_which_binds_installs_and_patches()
        {
            string log = Game.Log.ToString();
            int loaded = log.IndexOf("[Info:RidingCrop] RidingCrop 2.0.3 loaded (dll built ");
            // The loaded line must come before the ready line. A missing loaded line gives -1,
            // below the range, and a missing ready line gives an upper bound of -1 that no index
            // fits. Only the text up to the build stamp is matched.
            Assert.InRange(loaded, 0, log.IndexOf("[Info:RidingCrop] RidingCrop ready\n"));
            Assert.NotNull(ModInstaller.Current);
            Assert.False(Plugin.InStartup);
            Assert.Contains(Plugin.ModGuid, Harmony.GetPatchInfo(Create).Owners);
        }

        [Fact]
        public void Job02_the_settings_file_has_every_entry_and_old_keys_give_the_switches_their_default()
        {
            string text = File.ReadAllText(Game.ConfigPath);
            // Putting a newline before both the entry and the whole file means each entry must
            // fill a whole line, the first line included, and be followed by a newline.
            foreach (string line in new[] { "[General]", "Enable Mod = true", "Enable Crops = true", "Enable Sound = true", "[Sound]", "WhooshVolume = 1",
                "SlapVolume = 1", "ReplaceVanillaSounds = true", "SlapNormalize = true", "[DebugLog]", "Enable = true" })
                Assert.Contains("\n" + line + "\n", "\n" + text);

            // The live ConfigFile is kept so the finally block can rebind the mod to it; without
            // that, later tests would read the temporary file.
            ConfigFile original = ModSettings.EnableMod.ConfigFile;
            string path = Path.Combine(Directory.CreateTempSubdirectory("ridingcrop-cfg").FullName, "old.cfg");
            // The file holds only the old keys in their old sections, each set to false, and the
            // three switches must read false after binding it.
            File.WriteAllText(path, "[General]\nEnableAll = false\n[Crops]\nEnable = false\n[Sound]\nEnable = false\n");
            try
            {
                ModSettings.Bind(new ConfigFile(path, true));
                Assert.False(ModSettings.EnableMod.Value);
                Assert.False(ModSettings.CropsEnable.Value);
                Assert.False(ModSettings.SoundEnable.Value);
            }
            finally { ModSettings.Bind(original); }
        }

        [Fact]
        public void Job03_old_general_keys_are_carried_over_removed_and_saved()
        {
            string text = File.ReadAllText(Game.ConfigPath);
            // Game.Start wrote DebugLogging = true and Enabled = true under [General]. The first
            // must now show as [DebugLog] Enable, and both old keys must be gone from the saved
            // file.
            Assert.True(ModSettings.DebugLog.Value);
            Assert.Contains("ConfigMigration: [General] DebugLogging = True carried over to [DebugLog] Enable", Game.Log.ToString());
            Assert.DoesNotContain("DebugLogging", text);
            // None of the entries checked in Job02 contains the text Enabled, so any match would
            // be the old key left behind.
            Assert.DoesNotContain("Enabled", text);
        }

        [Fact]
        public void Job04_an_edit_of_the_file_while_the_game_runs_refreshes_the_features()
        {
            // Turning sounds off must stop the feature both in the installer's list and in its own
            // static flag. Turning it back on leaves the file as Job02 found it.
            Edit("Enable Sound = true", "Enable Sound = false");
            Assert.False(ModInstaller.Current.Features.IsRunning(SoundsFeature.FeatureId));
            Assert.False(SoundsFeature.Running);
            Edit("Enable Sound = false", "Enable Sound = true");
            Assert.True(SoundsFeature.Running);

            // The newline in front matches only a line whose key is exactly Enable, the [DebugLog]
            // switch, and not keys such as Enable Sound.
            Edit("\nEnable = true", "\nEnable = false");
            Assert.False(RuleLog.IsOn());
            Edit("\nEnable = false", "\nEnable = true");
            Assert.True(RuleLog.IsOn());

            // As in a game started with the crops off: nothing was registered.
            FieldInfo registered = typeof(CropsFeature).GetField("_registered", BindingFlags.Static | BindingFlags.NonPublic);
            registered.SetValue(null, false);
            // The flag is set back to true whatever happens, so later tests see the crops as
            // registered again.
            try
            {
                Edit("Enable Crops = true", "Enable Crops = false");
                Assert.False(CropsFeature.Running);
                Edit("Enable Crops = false", "Enable Crops = true");
                Assert.True(CropsFeature.Running);
                Assert.Contains("[Warning:RidingCrop] CropsFeature: switched on after startup", Game.Log.ToString());
            }
            finally { registered.SetValue(null, true); }
        }

        [Fact]
        public void Job05_seven_crops_with_their_stats_recipes_skill_looks_and_icons()
        {
            Assert.Equal(7, CropItems.Items.Count);
            // The loop index doubles as the tier passed to every CropBalance method.
            for (int tier = 0; tier < CropTable.All.Length; tier++)
            {
                CropDef def = CropTable.All[tier];
                GameObject prefab = ObjectDB.instance.GetItemPrefab(def.PrefabName);
                ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
                // The cast throws if the crop's status effect is not the mod's bleed, failing the
                // test at this point.
                var bleed = (SE_RidingCropBleed)shared.m_attackStatusEffect;
                Assert.Equal(def.DisplayName, shared.m_name);
                Assert.Equal(def.Description, shared.m_description);
                // Both arrays list eight stats in the same order, so one failure shows them all.
                // Block armour is held in m_blockPower and block force in m_deflectionForce.
                Assert.Equal(new[] { CropBalance.Blunt(tier), CropBalance.BleedPerSecond(tier), CropBalance.Durability(tier), CropBalance.StaggerMultiplier(tier), CropBalance.Knockback(tier), CropBalance.Stamina(tier), CropBalance.BlockArmor(tier), CropBalance.BlockForce(tier) },
                    new[] { shared.m_damages.m_blunt, bleed.m_damagePerTick, shared.m_maxDurability, shared.m_attack.m_staggerMultiplier, shared.m_attackForce, shared.m_attack.m_attackStamina, shared.m_blockPower, shared.m_deflectionForce });
                Assert.Equal(4, shared.m_maxQuality);
                Assert.Equal(CropSkill.Type, shared.m_skillType);
                Assert.Contains(bleed, ObjectDB.instance.m_StatusEffects);

                // Single demands exactly one recipe per crop prefab, and a duplicate or a missing
                // recipe throws.
                Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.gameObject == prefab);
                Assert.Equal(def.StationLevel, recipe.m_minStationLevel);
                // Each ingredient is written as its name, base amount and per-level amount, so
                // order and all three values must match.
                Assert.Equal(def.Ingredients.Select(i => i.Item + " " + i.Amount + "+" + i.UpgradeAmount),
                    recipe.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount + "+" + r.m_amountPerLevel));

                // Every MeshFilter, inactive ones included, must share the bundle's mesh object,
                // so a mesh left from another model fails here.
                Assert.All(prefab.GetComponentsInChildren<MeshFilter>(true), f => Assert.Same(CropAssets.Mesh, f.sharedMesh));
                Material material = prefab.GetComponentInChildren<MeshRenderer>().sharedMaterial;
                Assert.Same(CropAssets.Albedos[def.AlbedoName], material.mainTexture);
                Assert.Same(CropAssets.Normal, material.GetTexture("_BumpMap"));
                // The icon name is the albedo name with Albedo turned into Icon; for example,
                // crop_Albedo_V3 gives crop_Icon_V3, the pair TestBundle writes for each variant.
                Assert.Equal(def.AlbedoName.Replace("Albedo", "Icon"), shared.m_icons.Single().name);
                Assert.Same(shared.m_icons[0], bleed.m_icon);
            }
            // Only RidingCrop_V2 is checked for its station here; Job09 checks RidingCrop_V6 at
            // forge level 3.
            Assert.Equal("blackforge", ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "RidingCrop_V2").m_craftingStation.name);
            // The crops train a skill of their own rather than Clubs, and that skill's icon is the
            // bundle's unsuffixed crop_Icon.
            Assert.NotEqual(Skills.SkillType.Clubs, CropSkill.Type);
            Assert.Equal("crop_Icon", KySkills.Icon(CropSkill.Type).name);
            // The Club keeps its own name, so making the crops did not change the vanilla prefab's
            // shared data.
            Assert.Equal("$item_club", Game.Shared("Club").m_name);
        }

        [Fact]
        public void Job06_the_crops_sounds_are_clones_with_the_bundles_clips_and_replace_the_Clubs()
        {
            ZSFX whoosh = CropSounds.WhooshPrefab.GetComponent<ZSFX>();
            ZSFX slap = CropSounds.SlapPrefab.GetComponent<ZSFX>();
            Assert.Same(CropSounds.SlapPrefab, KyPrefabs.Get("sfx_ridingcrop_slap"));
            Assert.Equal("crop_whoosh_gain", whoosh.m_audioClips.Single().name);
            // The volume is fixed at 1 with no random range, and the concurrency cap is 0.
            Assert.Equal(new[] { 1f, 1f, 0f }, new[] { slap.m_minVol, slap.m_maxVol, slap.m_maxConcurrentSources });
            AudioClip clip = slap.m_audioClips.Single();
            // The prefab's AudioSource must hold the very same clip object.
            Assert.Same(clip, CropSounds.SlapPrefab.GetComponent<AudioSource>().clip);
            // 50 ms of lead-in less the 5 ms kept, normalised to 0.98 and then gained and limited.
            Assert.Equal("crop_slap_prepared_gain", clip.name);
            // The bundle's slap is 4410 samples, 2205 silent and then 2205 loud. Cutting the
            // lead-in to 220 samples, the 220.5 of 5 ms at 44100 Hz taken as 220, leaves 2425.
            Assert.Equal(4410 - 2205 + 220, clip.samples);
            var data = new float[clip.samples];
            clip.GetData(data, 0);
            Assert.Equal(0f, data[0]);
            // The loud part is 0.49, normalising doubles it to 0.98, and a gain of 1.5 makes 1.47,
            // which SoftLimit must bring back. The comparison allows three decimal places.
            Assert.Equal(SoundMath.SoftLimit(0.98f * 1.5f), data[clip.samples - 1], 3);

            ItemDrop.ItemData.SharedData crop = Game.Shared("RidingCrop");
            // The whoosh takes the place of the Club's swing. In the hit list, vfx_clubhit stays
            // first while the slap takes the place of sfx_club_hit.
            Assert.Equal(new[] { "sfx_ridingcrop_whoosh" }, crop.m_triggerEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            Assert.Equal(new[] { "vfx_clubhit", "sfx_ridingcrop_slap" }, crop.m_hitEffect.m_effectPrefabs.Select(e => e.m_prefab.name));

            // With sounds off, Apply must leave a Club-like item's hit list as the very same
            // object. The SharedData is a fresh one, so the real Club is not touched, and the
            // finally block restores the switch.
            ModSettings.SoundEnable.Value = false;
            try
            {
                EffectList clubHit = Game.Shared("Club").m_hitEffect;
                var club = new ItemDrop.ItemData.SharedData { m_hitEffect = clubHit };
                CropSounds.Apply(club);
                Assert.Same(clubHit, club.m_hitEffect);
            }
            finally { ModSettings.SoundEnable.Value = true; }
        }

        [Fact]
        public void Job07_one_slap_per_swing_whatever_it_hits()
        {
            EffectList hit = Game.Shared("RidingCrop").m_hitEffect;
            // Each call makes the crop's hit effects through the patched EffectList.Create and
            // counts the slap objects it returned.
            Func<int> slaps = () => hit.Create(new Vector3(), Quaternion.identity).Count(g => g.name.StartsWith("sfx_ridingcrop_slap"));
            Game.Frames(0.3f);
            // Two hits in the same frame must yield one slap between them.
            Assert.Equal(1, slaps() + slaps());
            Game.Frames(0.2f);
            // A hit 0.2 s after that slap still gets none, and one 0.5 s after it gets one again,
            // so the slap window lasts longer than 0.2 s and ends by 0.5 s.
            Assert.Equal(0, slaps());
            Game.Frames(0.3f);
            Assert.Equal(1, slaps());
        }

        [Fact]
        public void Job08_a_crops_hit_bleeds_the_target_each_second_for_the_attacker()
        {
            Character boar = new GameObject("Boar").AddComponent<Character>();
            Game.Hit(boar, "RidingCrop_V1");
            // This runs 120 frames of 0.05 s, and the bleed must have run its course within them.
            Game.Frames(6f);
            // Starting from 100, five ticks of 12.5 leave 100 - 62.5 = 37.5, checked to three
            // decimal places.
            Assert.Equal(100f - 5 * 12.5f, boar.GetHealth(), 3);
            Assert.Same(Game.Player, boar.m_lastHit.GetAttacker());
            // After its last tick the bleed must have removed itself from the target.
            Assert.Empty(boar.GetSEMan().GetStatusEffects());
            Assert.StartsWith("bleed SE_RidingCrop_V1_Bleed: 5/5 ticks of 12.5 damage", FlightRecorder.Describe(boar, "RidingCropBleed"));
        }

        [Fact]
        public void Job09_every_lab_hook_answers_from_the_live_game()
        {
            // The V4 crop is put in the player's hand, so the inHand and hasSlap hooks below have
            // an equipped crop to see.
            Game.Player.EquipItem(Game.Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("RidingCrop_V4"), 1));
            // Hooks are the static non-public methods that carry TestHookAttribute anywhere in the
            // mod's assembly, keyed by the attribute's name. Two hooks with one name make
            // ToDictionary throw.
            var hooks = typeof(Plugin).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<TestHookAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<TestHookAttribute>().Name);
            // Arguments beyond the parameter list are dropped, and missing ones take the
            // parameter's default, so one call shape suits every hook.
            Func<string, object[], object> call = (name, args) => hooks[name].Invoke(null, hooks[name].GetParameters().Select((p, i) => i < args.Length ? args[i] : p.DefaultValue).ToArray());
            // Every hook runs once before the specific checks, given crops for feature and tab
            // queries and RidingCrop for the rest, so any hook that throws fails the test.
            foreach (string name in hooks.Keys)
                call(name, new object[] { name.EndsWith("Running") || name.EndsWith("Registered") ? "crops" : "RidingCrop" });

            // The hooks return object, so each expected value must also match in type: a boxed 7
            // is an int and 12.5f is a float.
            Assert.Equal(7, call("ridingcrop.crops", new object[0]));
            Assert.Equal(true, call("ridingcrop.featureRunning", new object[] { "sounds" }));
            Assert.Equal(true, call("ridingcrop.tabRegistered", new object[] { "sounds" }));
            Assert.Equal("forge 3", call("ridingcrop.station", new object[] { "RidingCrop_V6" }));
            Assert.Equal("LeatherScraps:5,Resin:1,Wood:3", call("ridingcrop.cost", new object[] { "RidingCrop", 2 }));
            Assert.Equal(12.5f, call("ridingcrop.bleedDps", new object[] { "RidingCrop_V1" }));
            Assert.Equal(true, call("ridingcrop.inHand", new object[] { "RidingCrop_V4" }));
            Assert.Equal(true, call("ridingcrop.hasSlap", new object[] { "RidingCrop_V4" }));
            Assert.EndsWith("\n4 PASS, 0 FAIL, 0 SKIP", (string)call("ridingcrop.selftest", new object[0]));
        }

        [Fact]
        public void Job10_shutdown_stops_the_watcher_the_features_and_the_patches()
        {
            // Destroying the loader must tear the mod down at once: no installer, no running
            // feature and no patch left on EffectList.Create.
            UnityEngine.Object.Destroy(Game.Loader);
            Assert.Null(ModInstaller.Current);
            Assert.False(CropsFeature.Running || SoundsFeature.Running);
            Assert.DoesNotContain(Plugin.ModGuid, Harmony.GetPatchInfo(Create).Owners);
            // Job04 left Enable Sound = true in the file, so the edit finds its text. The setting
            // staying true shows that nothing reloaded the file after shutdown.
            Edit("Enable Sound = true", "Enable Sound = false");
            Assert.True(ModSettings.SoundEnable.Value);
        }

        [Fact]
        public void Job11_the_settings_are_shared_from_the_server_admin_only()
        {
            // This runs after the shutdown in Job10, so the registration must outlast it.
            Assert.Contains(ModSettings.EnableMod.ConfigFile, ModSync.SharedAdminOnly);
        }
    }
}
