/*
 * Test hooks, each found by its TestHook id, read the mod's current state from the ObjectDB
 * recipes and item prefabs and from the local player. They return plain values or strings that the
 * caller compares with expected ones. The item hooks go through Shared or RecipeOf, which throw
 * when the item or recipe is absent, so a missing item shows up as an error instead of a default
 * value. The player hooks return false when there is no local player, except SkillLevel, which
 * throws.
 */
using System;
using System.Linq;
using System.Reflection;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using RidingCrop.Bootstrap;
using UnityEngine;

namespace RidingCrop.Testing
{
    // Mod-side automation hooks for the Lab, found through their TestHook
    // attributes. Simulated input and the arena position live in
    // KydlCore.Common.TestArena; what remains is the mod's own facts: its crops,
    // its skill, its in-hand item.
    internal static class ModTestHooks
    {
        /// <summary>
        /// Throws when there is no world, when the prefab name is unknown, or when the prefab has
        /// no ItemDrop. It returns the item's shared data, which the hooks below read.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab)
        {
            GameObject p = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            if (p == null || p.GetComponent<ItemDrop>() == null) { throw new Exception("item " + prefab + " not found"); }
            return p.GetComponent<ItemDrop>().m_itemData.m_shared;
        }

        private static Recipe RecipeOf(string prefab)
        {
            // Matches a recipe by the name of its output item. If several recipes match, the first
            // one is used.
            Recipe r = ObjectDB.instance.m_recipes.FirstOrDefault(x => x != null && x.m_item != null && x.m_item.name == prefab);
            if (r == null) { throw new Exception("no recipe for " + prefab); }
            return r;
        }

        [TestHook("ridingcrop.arena")] private static string Arena() { return TestArena.MovePlayer(); }

        /// <summary>
        /// Returns false, instead of throwing, while the installer has not been set up.
        /// </summary>
        [TestHook("ridingcrop.featureRunning")] private static bool FeatureRunning(string id) { return ModInstaller.Current != null && ModInstaller.Current.Features.IsRunning(id); }
        [TestHook("ridingcrop.tabRegistered")] private static bool TabRegistered(string id) { return KyHub.HasTab(Plugin.ModGuid, id); }
        [TestHook("ridingcrop.selftest")] private static string SelfTest() { return TestLabSupport.RunInGameTests(typeof(InGameTests), true); }

        /// <summary>
        /// Counts the CropTable entries whose prefab exists, to compare with CropTable.All.Length.
        /// It reads ObjectDB.instance directly, so it needs a loaded world.
        /// </summary>
        [TestHook("ridingcrop.crops")] private static int Crops() { return CropTable.All.Count(c => ObjectDB.instance.GetItemPrefab(c.PrefabName) != null); }

        /// <summary>
        /// Rounded to two decimals so that float noise does not break exact comparisons. For
        /// example, 7.999 becomes 8.
        /// </summary>
        [TestHook("ridingcrop.blunt")] private static float Blunt(string prefab) { return (float)Math.Round(Shared(prefab).m_damages.m_blunt, 2); }
        [TestHook("ridingcrop.damage")] private static float Damage(string prefab)
        {
            HitData.DamageTypes d = Shared(prefab).m_damages;
            // Total of ten damage types, rounded the same way. For example, blunt 10 plus slash
            // 2.5 gives 12.5.
            return (float)Math.Round(d.m_blunt + d.m_slash + d.m_pierce + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit + d.m_chop + d.m_pickaxe, 2);
        }
        [TestHook("ridingcrop.skill")] private static string Skill(string prefab) { return Shared(prefab).m_skillType.ToString(); }
        [TestHook("ridingcrop.maxQuality")] private static int MaxQuality(string prefab) { return Shared(prefab).m_maxQuality; }
        [TestHook("ridingcrop.durability")] private static float Durability(string prefab) { return Shared(prefab).m_maxDurability; }
        // Bleed as dealt DPS (the effect's damage is per tick).
        [TestHook("ridingcrop.bleedDps")]
        private static float BleedDps(string prefab)
        {
            // Damage per second is damage per tick divided by the tick interval. For example, 3
            // per tick every 0.5 s gives 6. Any other kind of status effect, or none, gives 0.
            SE_RidingCropBleed s = Shared(prefab).m_attackStatusEffect as SE_RidingCropBleed;
            return s == null ? 0f : (float)Math.Round(s.m_damagePerTick / s.m_tickInterval, 2);
        }

        [TestHook("ridingcrop.hasRecipe")] private static bool HasRecipe(string prefab) { return ObjectDB.instance.m_recipes.Any(r => r != null && r.m_item != null && r.m_item.name == prefab); }
        /// <summary>
        /// Returns a string such as "forge 2". When the recipe has no crafting station, the name
        /// part is "none".
        /// </summary>
        [TestHook("ridingcrop.station")] private static string Station(string prefab) { Recipe r = RecipeOf(prefab); return (r.m_craftingStation != null ? r.m_craftingStation.name : "none") + " " + r.m_minStationLevel; }
        // prefab:amount pairs, for an exact cost comparison.
        [TestHook("ridingcrop.cost")]
        private static string Cost(string prefab, int quality = 1)
        {
            Recipe r = RecipeOf(prefab);
            // GetAmount(quality) gives the cost at one upgrade level, so each level can be
            // checked. Pairs keep recipe order, for example "a:4,b:2".
            return string.Join(",", r.m_resources.Where(q => q != null && q.m_resItem != null).Select(q => q.m_resItem.name + ":" + q.GetAmount(quality)).ToArray());
        }

        [TestHook("ridingcrop.owned")] private static bool Owned(string prefab) { Inventory i = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null; return i != null && i.GetAllItems().Any(it => it.m_dropPrefab != null && it.m_dropPrefab.name == prefab); }
        [TestHook("ridingcrop.inHand")]
        private static bool InHand(string prefab)
        {
            Player p = Player.m_localPlayer;
            if (p == null) { return false; }
            // m_rightItem is not public, so it is read by reflection. If the field cannot be
            // found, the hook returns false.
            FieldInfo f = typeof(Humanoid).GetField("m_rightItem", BindingFlags.Instance | BindingFlags.NonPublic);
            ItemDrop.ItemData it = f != null ? f.GetValue(p) as ItemDrop.ItemData : null;
            return it != null && it.m_dropPrefab != null && it.m_dropPrefab.name == prefab;
        }
        [TestHook("ridingcrop.skillLevel")] private static float SkillLevel(string prefab) { Player p = Player.m_localPlayer; if (p == null) { throw new Exception("no player"); } return p.GetSkills().GetSkillLevel(Shared(prefab).m_skillType); }
        /// <summary>
        /// True only when a slap prefab exists and this item's hit effect list holds that exact
        /// object. With sounds off, or with no template found, it is false.
        /// </summary>
        [TestHook("ridingcrop.hasSlap")] private static bool HasSlap(string prefab) { GameObject slap = CropSounds.SlapPrefab; EffectList h = Shared(prefab).m_hitEffect; return slap != null && h != null && h.m_effectPrefabs != null && h.m_effectPrefabs.Any(e => e != null && e.m_prefab == slap); }
    }
}
