/*
 * Holds read-only data for the crops and their recipes. CropTable creates one CropDef per crop,
 * each with a list of CropIngredient values. Each ingredient works out its own upgrade cost from
 * the craft amount. Nothing can be changed after construction except the contents of the
 * ingredient array.
 */
using RidingCrop.Core;
using System;

namespace RidingCrop {
    // One ingredient of a recipe: item prefab name and amount.
    // An upgrade costs half of the amount, rounded up (min 1).
    internal sealed class CropIngredient {
        internal CropIngredient(string item, int amount) {
            if (RuleLog.IsOn()) RuleLog.Verbose($"CropIngredient.CropIngredient(item={item}, amount={amount})");
            Item = item;
            Amount = amount;
        }
        internal string Item { get; }
        internal int Amount { get; }
        /// <summary>
        /// Adding 1 before the integer division rounds halves up: 10 → 5, 5 → 3, 2 → 1, 1 → 1. An
        /// amount of 0 still costs 1.
        /// </summary>
        internal int UpgradeAmount { get { return Math.Max(1, (Amount + 1) / 2); } }
    }

    // One crop: prefab name, display name, description, albedo texture, crafting station and recipe.
    internal sealed class CropDef {
        internal CropDef(string prefabName, string displayName, string description, string albedoName,
              CropStation station, int stationLevel, params CropIngredient[] ingredients) {
            if (RuleLog.IsOn()) RuleLog.Verbose($"CropDef.CropDef(prefabName={prefabName}, displayName={displayName}, description={description}, albedoName={albedoName}, station={station}, stationLevel={stationLevel})");
            PrefabName = prefabName;
            DisplayName = displayName;
            Description = description;
            AlbedoName = albedoName;
            Station = station;
            StationLevel = stationLevel;
            // The params array is stored as given, not copied.
            Ingredients = ingredients;
        }

        internal string PrefabName { get; }
        internal string DisplayName { get; }
        internal string Description { get; }
        internal string AlbedoName { get; }
        internal CropStation Station { get; }
        internal int StationLevel { get; }
        internal CropIngredient[] Ingredients { get; }
    }
}
