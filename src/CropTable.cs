/*
 * Lists the seven crops in one fixed order. The order follows station and station level (Workbench
 * 1–2, Forge 1–3, BlackForge 1–2), not the _V suffixes, so RidingCrop_V3 is third and
 * RidingCrop_V2 is sixth. Each AlbedoName must match the name of an albedo texture loaded by
 * CropAssets.Load; case is ignored, and Load logs an error for any crop whose texture is missing.
 */
namespace RidingCrop {
    /// <summary>
    /// Every recipe uses 10 of a hide, 2 of a material and 5 of a wood. Using
    /// CropIngredient.UpgradeAmount, an upgrade costs 5, 1 and 3 of them.
    /// </summary>
    internal static class CropTable {
        /// <summary>
        /// Holds the vanilla prefab name "Club" as a constant.
        /// </summary>
        internal const string VanillaBasePrefab = "Club";

        // The seven crops with their albedo texture, crafting station and recipe.
        internal static readonly CropDef[] All = new[] {
            new CropDef("RidingCrop",        "Do I boar you?", "A slim leather-wrapped riding crop with a gold-capped handle. It stings.",
                      "crop_Albedo", CropStation.Workbench, 1, new CropIngredient("LeatherScraps", 10), new CropIngredient("Resin", 2), new CropIngredient("Wood", 5)),
            new CropDef("RidingCrop_V1",     "Dear, oh deer!", "A scarlet-wrapped riding crop with black fittings and a white-bound collar. Hits harder than the crop before it.",
                      "crop_Albedo_V1", CropStation.Workbench, 2, new CropIngredient("DeerHide", 10), new CropIngredient("Bronze", 2), new CropIngredient("FineWood", 5)),
            new CropDef("RidingCrop_V3",     "Bear with me!", "A black riding crop with red fittings and a red-bound collar. Hits harder than the crop before it.",
                      "crop_Albedo_V3", CropStation.Forge, 1, new CropIngredient("BjornHide", 10), new CropIngredient("SurtlingCore", 2), new CropIngredient("RoundLog", 5)),
            new CropDef("RidingCrop_V4",     "Howl yeah!", "A white riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                      "crop_Albedo_V4", CropStation.Forge, 2, new CropIngredient("WolfPelt", 10), new CropIngredient("Obsidian", 2), new CropIngredient("FineWood", 5)),
            new CropDef("RidingCrop_V6",     "Loxy Poxy", "A burnt-orange riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                      "crop_Albedo_V6", CropStation.Forge, 3, new CropIngredient("LoxPelt", 10), new CropIngredient("Tar", 2), new CropIngredient("ElderBark", 5)),
            new CropDef("RidingCrop_V2",     "Askvin worthy", "A deep green riding crop with black fittings and a black-bound collar. Hits harder than the crop before it.",
                      "crop_Albedo_V2", CropStation.BlackForge, 1, new CropIngredient("AskHide", 10), new CropIngredient("CharredBone", 2), new CropIngredient("Blackwood", 5)),
            new CropDef("RidingCrop_V5",     "Seal the deal!", "A weathered, bone-grey riding crop with brown fittings and a brown-bound collar. The finest of the family.",
                      "crop_Albedo_V5", CropStation.BlackForge, 2, new CropIngredient("MooseHide", 10), new CropIngredient("SealHide", 2), new CropIngredient("Frostwood", 5)),
        };
    }
}
