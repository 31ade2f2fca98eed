/*
 * Works out each tier's numbers from tier 0 to Tiers - 1. Blunt and bleed rise by a fixed factor
 * per tier and durability by a fixed step, while the other stats come straight from seven-entry
 * tables indexed by tier. A tier outside that range throws IndexOutOfRangeException in the table
 * lookups, and quality only adds a flat amount on top of the tier values.
 */
using UnityEngine;

namespace RidingCrop {
    // Stats per crop tier. Blunt damage, bleed and durability grow with the tier; stagger, knockback, stamina
    // and block values come from the per-tier tables.
    internal static class CropBalance {
        internal const float BaseBluntDamage = 20f;
        internal const float BaseBleedDamagePerSecond = 10f;
        internal const float BleedDurationSeconds = 5f;

        internal const float DamageGrowthPerTier = 0.4f;
        internal const float BleedGrowthPerTier = 0.25f;
        internal const float ParryBonus = 2f;
        internal const float LastChainDamageMultiplier = 2f;

        internal const float BaseDurability = 200f;
        internal const float DurabilityStepPerTier = 50f;

        internal const float UpgradeBluntFractionOfBase = 0.30f;
        internal const float UpgradeDurabilityFractionOfBase = 0.20f;

        internal const int MaxQuality = 4;

        /// <summary>
        /// All five tables have seven entries, so any tier below Tiers is valid for every lookup.
        /// </summary>
        internal static int Tiers { get { return StaggerTable.Length; } }

        private static readonly float[] StaggerTable = { 12f, 25f, 35f, 55f, 95f, 125f, 150f };
        private static readonly float[] KnockbackTable = { 30f, 60f, 80f, 100f, 100f, 100f, 100f };
        private static readonly float[] StaminaTable = { 6f, 8f, 10f, 12f, 14f, 16f, 18f };
        private static readonly float[] BlockArmorTable = { 3f, 12f, 21f, 30f, 39f, 57f, 66f };
        private static readonly float[] BlockForceTable = { 20f, 30f, 30f, 30f, 30f, 30f, 30f };


        /// <summary>
        /// Tier 2 gives 20 × 1.4² = 39.2, and tier 6 gives 20 × 1.4⁶ ≈ 150.6.
        /// </summary>
        internal static float Blunt(int tier) { return BaseBluntDamage * Mathf.Pow(1f + DamageGrowthPerTier, tier); }
        /// <summary>
        /// Tier 2 gives 10 × 1.25² = 15.625 per second.
        /// </summary>
        internal static float BleedPerSecond(int tier) { return BaseBleedDamagePerSecond * Mathf.Pow(1f + BleedGrowthPerTier, tier); }
        /// <summary>
        /// Tier 0 gives 200 and tier 6 gives 200 + 6 × 50 = 500.
        /// </summary>
        internal static float Durability(int tier) { return BaseDurability + DurabilityStepPerTier * tier; }

        // Quality delta: per additional level +6 Blunt, +40 Durability.
        internal static float BluntPerLevel { get { return 6f; } }
        internal static float DurabilityPerLevel { get { return 40f; } }
        /// <summary>
        /// Quality 1 is the base value. Tier 0 at quality 4 gives 20 + 3 × 6 = 38. Quality is not
        /// bounded here.
        /// </summary>
        internal static float BluntAtQuality(int tier, int quality) { return Blunt(tier) + (quality - 1) * BluntPerLevel; }

        internal static float Stagger(int tier) { return StaggerTable[tier]; }
        /// <summary>
        /// The ratio makes multiplier × Blunt equal to the table stagger. Tier 0 gives 12 / 20 =
        /// 0.6, and tier 6 gives 150 / 150.6 ≈ 0.996.
        /// </summary>
        internal static float StaggerMultiplier(int tier) { return StaggerTable[tier] / Blunt(tier); }
        internal static float Knockback(int tier) { return KnockbackTable[tier]; }
        internal static float Stamina(int tier) { return StaminaTable[tier]; }
        internal static float BlockArmor(int tier) { return BlockArmorTable[tier]; }
        internal static float BlockForce(int tier) { return BlockForceTable[tier]; }
    }
}
