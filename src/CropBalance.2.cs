using System;

namespace RidingCrop
{
    /// <summary>
    /// The formulas behind one crop's stats, so the Riding Crop sheet can be checked without the game.
    /// Blunt damage grows 40% per tier and bleed 25% per tier; stagger, knockback, stamina and block
    /// come from the tables below.
    /// </summary>
    internal static class CropBalance
    {
        internal const float BaseBluntDamage = 20f;
        internal const float BaseBleedDamagePerSecond = 10f;
        internal const float BleedDurationSeconds = 5f;
        internal const float DamageGrowthPerTier = 0.4f;
        internal const float BleedGrowthPerTier = 0.25f;
        internal const float ParryBonus = 2f;
        // The final strike of a combo hits for twice the damage of
        // the strikes before it.
        internal const float LastChainDamageMultiplier = 2f;
        internal const float BaseDurability = 200f;
        internal const float DurabilityStepPerTier = 50f;
        internal const float UpgradeBluntFractionOfBase = 0.30f;
        internal const float UpgradeDurabilityFractionOfBase = 0.20f;
        internal const int MaxQuality = 4;

        // Indexed by tier (0 = the first crop).
        private static readonly float[] StaggerTable =      { 12f, 25f, 35f,  55f,  95f, 125f, 150f };
        private static readonly float[] KnockbackTable =    { 30f, 60f, 80f, 100f, 100f, 100f, 100f };
        private static readonly float[] StaminaTable =      {  6f,  8f, 10f,  12f,  14f,  16f,  18f };

        internal static int Tiers => StaggerTable.Length;

        // Blunt damage added by every extra quality level.
        internal static float BluntPerLevel => 6f;

        // Durability added by every extra quality level.
        internal static float DurabilityPerLevel => 40f;

        internal static float Blunt(int tier)          => BaseBluntDamage * (float)Math.Pow(1.4f, tier);
        internal static float BluntAtQuality(int tier, int quality) => Blunt(tier) + (quality - 1) * BluntPerLevel;
        internal static float BleedPerSecond(int tier) => BaseBleedDamagePerSecond * (float)Math.Pow(1.25, tier);
        internal static float Durability(int tier)     => BaseDurability + DurabilityStepPerTier * tier;
        internal static float Stagger(int tier)        => StaggerTable[tier];
        // The tier's stagger expressed relative to its blunt damage.
        internal static float StaggerMultiplier(int tier) => Stagger(tier) / Blunt(tier);
        internal static float Knockback(int tier)      => KnockbackTable[tier];
        internal static float Stamina(int tier)        => StaminaTable[tier];

        internal static float BlockArmor(int tier)     => BlockArmorTable[tier];
        internal static float BlockForce(int tier)     => BlockForceTable[tier];

        private static readonly float[] BlockArmorTable = { 3f,  12f,  21f,  30f,  39f,  57f,  66f };
        private static readonly float[] BlockForceTable = { 20f, 30f,  30f,  30f,  30f,  30f,  30f };
    }
}
