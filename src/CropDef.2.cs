using System;

namespace RidingCrop
{
    /// <summary>
    /// One ingredient of a crop's recipe: an item prefab and its amount.
    /// </summary>
    internal sealed class CropIngredient
    {
        internal CropIngredient(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }

        internal string Item { get; }
        internal int Amount { get; }

        /// <summary>
        /// Amount for a quality upgrade: half the recipe amount, rounded up,
        /// and at least 1.
        /// </summary>
        internal int UpgradeAmount => Math.Max(1, (Amount + 1) / 2);
    }

    internal sealed class CropDef
    {
        internal CropDef(string prefabName, string displayName, string description,
                         string albedoName, CropStation station, int stationLevel,
                         params CropIngredient[] ingredients)
        {
            PrefabName = prefabName;
            DisplayName = displayName;
            Description = description;
            AlbedoName = albedoName;
            Station = station;
            StationLevel = stationLevel;
            Ingredients = ingredients;
        }

        internal string PrefabName { get; }
        internal string DisplayName { get; }
        internal string Description { get; }
        /// <summary>Name of the crop's albedo texture in the asset bundle.</summary>
        internal string AlbedoName { get; }
        internal CropStation Station { get; }
        internal int StationLevel { get; }
        internal CropIngredient[] Ingredients { get; }
    }

    /// <summary>
    /// The seven crops with their names, descriptions, textures, crafting
    /// stations and recipes.
    /// </summary>
    internal static class CropTable
    {
        // Every crop is built as a clone of this vanilla weapon.
        internal const string VanillaBasePrefab = "Club";

        internal static readonly CropDef[] All =
        {
            new CropDef("RidingCrop", "Do I boar you?",
                "A slim leather-wrapped riding crop with a gold-capped handle. It stings.",
                "crop_Albedo", CropStation.Workbench, 1,
                new CropIngredient("LeatherScraps", 10), new CropIngredient("Resin", 2), new CropIngredient("Wood", 5)),
            new CropDef("RidingCrop_V1", "Dear, oh deer!",
                "A scarlet-wrapped riding crop with black fittings and a white-bound collar. Hits harder than the crop before it.",
                "crop_Albedo_V1", CropStation.Workbench, 2,
                new CropIngredient("DeerHide", 10), new CropIngredient("Bronze", 2), new CropIngredient("FineWood", 5)),
            new CropDef("RidingCrop_V3", "Bear with me!",
                "A black riding crop with red fittings and a red-bound collar. Hits harder than the crop before it.",
                "crop_Albedo_V3", CropStation.Forge, 1,
                new CropIngredient("BjornHide", 10), new CropIngredient("SurtlingCore", 2), new CropIngredient("RoundLog", 5)),
            new CropDef("RidingCrop_V4", "Howl yeah!",
                "A white riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                "crop_Albedo_V4", CropStation.Forge, 2,
                new CropIngredient("WolfPelt", 10), new CropIngredient("Obsidian", 2), new CropIngredient("FineWood", 5)),
            new CropDef("RidingCrop_V6", "Loxy Poxy",
                "A burnt-orange riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                "crop_Albedo_V6", CropStation.Forge, 3,
                new CropIngredient("LoxPelt", 10), new CropIngredient("Tar", 2), new CropIngredient("ElderBark", 5)),
            new CropDef("RidingCrop_V2", "Askvin worthy",
                "A deep green riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                "crop_Albedo_V2", CropStation.BlackForge, 1,
                new CropIngredient("AskHide", 10), new CropIngredient("CharredBone", 2), new CropIngredient("Blackwood", 5)),
            new CropDef("RidingCrop_V5", "Seal the deal!",
                "A weathered, bone-grey riding crop with brown fittings and a brown-bound collar. The finest of the family.",
                "crop_Albedo_V5", CropStation.BlackForge, 2,
                new CropIngredient("MooseHide", 10), new CropIngredient("SealHide", 2), new CropIngredient("Frostwood", 5)),
        };
    }
}
