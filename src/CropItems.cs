/*
 * Builds each riding-crop tier from CropTable.All. AddAll walks the table in order, and AddTier
 * clones the stock Club, calls ApplyVisuals to hang new mesh children off it, rewrites the shared
 * item data through ApplyBalance and ApplyIcon, then hands the prefab and its recipe to KyItems.
 * The table index doubles as the tier index for every CropBalance lookup. Visual children from all
 * tiers collect in Visuals, and ApplyAlignment orients them only once the whole loop is done.
 * Items holds just the prefabs that KyItems accepted, so its count against the table length tells
 * whether the family is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KydlCore.Common;
using KydlCore.Features.Items.Contracts;
using RidingCrop.Core;
using UnityEngine;

namespace RidingCrop
{
    // ====================================================================================
    // CropItems - the Riding Crops family.
    //
    // It clones the vanilla Club, swaps its mesh and skin, rewrites its stats, and
    // describes its recipe to KyResource/KyRecipe/KyContribution. It logs a line per item,
    // so a failure says which one is missing and why.
    //
    // Orientation: the rotation, grip offset and scale are applied to the
    // RidingCropVisual children's local transforms, so the prefab's root keeps the
    // vanilla transform untouched.
    // ====================================================================================
    internal static class CropItems
    {
        /// <summary>
        /// Euler angles in degrees for each RidingCropVisual child, applied in ApplyAlignment
        /// through Quaternion.Euler, which turns about Z, then X, then Y.
        /// </summary>
        private const float RotationX = 270f;
        private const float RotationY = 180f;
        private const float RotationZ = 0f;
        /// <summary>
        /// Distance in metres the mesh is shifted along its own rotated axis; see ApplyAlignment.
        /// </summary>
        private const float GripOffset = 0.18f;
        private const float ModelScale = 1f;

        /// <summary>
        /// Set on the first AddAll call, before any tier is tried, so later calls return at once
        /// even if some tiers failed; tiers are never retried.
        /// </summary>
        private static bool _done;

        /// <summary>
        /// Every RidingCropVisual transform made by ApplyVisuals across all tiers, waiting for
        /// ApplyAlignment.
        /// </summary>
        private static readonly List<Transform> Visuals = new List<Transform>();

        // Registered items, in tier order.
        internal static List<GameObject> Items { get; } = new List<GameObject>();

        /// <summary>
        /// Registers every tier, each inside its own try, so an exception in one tier is logged and
        /// the rest still run. For a three-row table where one tier throws, Items ends with 2
        /// entries and the INCOMPLETE error reports 2 of 3.
        /// </summary>
        internal static void AddAll()
        {
            if (_done)
            {
                ModLog.Verbose("CropItems.AddAll: already done, nothing to repeat - items=" + Items.Count);
                if (RuleLog.IsOn()) ModLog.Verbose("CropItems.AddAll: returns because the crops were already added (done=" + _done + ", items=" + Items.Count + ") (line 43)");
                return;
            }
            _done = true;
            // The loop index is passed as the tier index, so the table's row order sets each
            // crop's stats.
            for (int i = 0; i < CropTable.All.Length; i++)
            {
                try
                {
                    AddTier(CropTable.All[i], i);
                }
                catch (Exception ex)
                {
                    ModLog.Error("CropItems: could not add '" + CropTable.All[i].PrefabName + "': " + ex);
                }
            }
            // Alignment runs once, after the loop, so it covers the visuals of every tier,
            // including those whose registration later failed.
            ApplyAlignment();
            if (Items.Count < CropTable.All.Length)
            {
                ModLog.Error("CropItems: Riding Crop family INCOMPLETE: only " + Items.Count + " of " +
                             CropTable.All.Length + " item(s) registered. See the errors above.");
                return;
            }
            ModLog.Info("CropItems: Riding Crop family registered: " + Items.Count + " of " + CropTable.All.Length + " item(s).");
        }

        // "forge" = the Forge, "blackforge" = the Black Forge, anything else the workbench.
        private static string StationName(CropStation station)
        {
            if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.StationName(station={station})");
            // Any station value other than Forge or BlackForge falls to the default and gets the
            // workbench.
            switch (station)
            {
                case CropStation.Forge:
                    if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.StationName: returns \"forge\" (line 78) - inputs (station={station})");
                    return "forge";
                case CropStation.BlackForge:
                    if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.StationName: returns \"blackforge\" (line 79) - inputs (station={station})");
                    return "blackforge";
                default:
                    if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.StationName: returns \"piece_workbench\" (line 80) - inputs (station={station})");
                    return "piece_workbench";
            }
        }

        /// <summary>
        /// Builds one tier. Each early return leaves it out of Items, which AddAll then counts as
        /// missing.
        /// </summary>
        private static void AddTier(CropDef tier, int index)
        {
            // Checked before cloning, so a tier with no texture leaves no cloned prefab behind.
            if (!CropAssets.Albedos.ContainsKey(tier.AlbedoName))
            {
                ModLog.Error("CropItems: skipping '" + tier.PrefabName + "' (tier " + index + "): texture '" +
                             tier.AlbedoName + "' is not in the asset bundle.");
                return;
            }

            // Each ingredient becomes one resource: Amount is needed to craft, AmountPerLevel for
            // each upgrade.
            KyResource[] resources = tier.Ingredients
                .Select(i => new KyResource(i.Item, i.Amount) { AmountPerLevel = i.UpgradeAmount })
                .ToArray();
            // The recipe crafts one item at the mapped station, at StationLevel or above.
            var recipe = new KyRecipe
            {
                CraftingStation = StationName(tier.Station),
                MinStationLevel = tier.StationLevel,
                Amount = 1,
                Resources = resources
            };

            // The clone carries the Club's ItemDrop and shared data, which the next steps
            // overwrite; a null prefab or a missing ItemDrop aborts the tier.
            GameObject prefab = KyPrefabs.Clone(tier.PrefabName, CropTable.VanillaBasePrefab);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                ModLog.Error("CropItems: could not clone vanilla prefab 'Club' (prefab=" + (prefab != null) +
                             "). '" + tier.PrefabName + "' not added.");
                return;
            }

            // ApplyVisuals logs its own failures and returns without throwing, so the tier carries
            // on with the Club's look in that case.
            ApplyVisuals(prefab, tier);
            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': station " + tier.Station + " level " + tier.StationLevel +
                           " (quality 1), ingredients: " +
                           string.Join(", ", resources.Select(r => r.Amount + " " + r.Item + " (+" + r.AmountPerLevel + "/upgrade)").ToArray()));

            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_name = tier.DisplayName;
            shared.m_description = tier.Description;
            // Points the item data at the clone, so a dropped crop spawns the crop prefab rather
            // than the Club.
            drop.m_itemData.m_dropPrefab = prefab;
            // With no skill registered, the Club's skill type stays in place.
            if (CropSkill.Type != Skills.SkillType.None)
                shared.m_skillType = CropSkill.Type;

            // Balance runs before the icon, so the bleed it creates already exists when ApplyIcon
            // gives it the same sprite.
            SE_RidingCropBleed bleed = ApplyBalance(shared, tier, index);
            CropSounds.Apply(shared);
            ApplyIcon(shared, bleed, tier);

            // The prefab is added to KyPrefabs before KyItems sees it; a refusal below does not
            // take it back out but keeps it out of Items.
            KyPrefabs.Add(prefab);
            // The id is the prefab name lower-cased behind a prefix: a PrefabName of 'CropA' gives
            // 'ridingcrop:cropa'.
            var contribution = new KyContribution
            {
                Id = "ridingcrop:" + tier.PrefabName.ToLowerInvariant(),
                ModGuid = Plugin.ModGuid,
                DisplayName = tier.DisplayName,
                Prefab = prefab,
                Kind = KyKind.Item,
                Recipe = recipe,
                RegisterInGame = true,
                Tags = new[] { "RidingCrop", "weapon" }
            };
            KyResult result = KyItems.Contribute(contribution);
            if (!result.Accepted)
            {
                ModLog.Error("CropItems: KY-Items refused '" + tier.PrefabName + "': " + result.Reason);
                return;
            }
            // Only accepted prefabs are counted, so Items keeps table order minus any tier that
            // failed.
            Items.Add(prefab);
            ModLog.Verbose("CropItems: '" + tier.DisplayName + "' (" + tier.PrefabName + ") registered as tier " + index);
        }

        /// <summary>
        /// Looks up the tier's icon by its texture name and gives it to the item, its bleed and the
        /// skill.
        /// </summary>
        private static void ApplyIcon(ItemDrop.ItemData.SharedData shared, SE_RidingCropBleed bleed, CropDef tier)
        {
            // Replace acts on every occurrence: an albedo named 'CropAlbedo_1' looks for
            // 'CropIcon_1'.
            string iconName = tier.AlbedoName.Replace("Albedo", "Icon");
            Sprite icon;
            // On a miss the item keeps the Club's icon and the bleed keeps whatever icon it had.
            if (!CropAssets.Icons.TryGetValue(iconName, out icon) || icon == null)
            {
                ModLog.Warn("CropItems: icon '" + iconName + "' is not in the asset bundle; '" + tier.PrefabName +
                            "' keeps the Club's icon (rebuild the bundle in Unity: Valheim > Export RidingCrop icons, then Build Riding Crop Bundle).");
                return;
            }
            shared.m_icons = new[] { icon };
            if (bleed != null)
                bleed.m_icon = icon;
            // Every tier offers its icon, but CropSkill.SetIcon only takes the first one, so the
            // skill shows the icon of the earliest tier that found its sprite.
            CropSkill.SetIcon(icon);
            ModLog.Verbose("CropItems: '" + tier.PrefabName + "' icon " + icon.name + " from the bundle");
        }

        /// <summary>
        /// Overwrites the cloned Club's combat stats with the tier's CropBalance values. Returns
        /// the bleed put on its attack, or null when there is none.
        /// </summary>
        private static SE_RidingCropBleed ApplyBalance(ItemDrop.ItemData.SharedData shared, CropDef tier, int index)
        {
            float blunt = CropBalance.Blunt(index);
            float bleedPerSecond = CropBalance.BleedPerSecond(index);
            float durability = CropBalance.Durability(index);
            // The Club's blunt and durability are read before being overwritten, only for the
            // comparison in the log line.
            float clubBlunt = shared.m_damages.m_blunt;

            // A fresh DamageTypes holds blunt alone, so any other damage type the Club had is
            // dropped; each upgrade level adds BluntPerLevel.
            shared.m_damages = new HitData.DamageTypes { m_blunt = blunt };
            shared.m_damagesPerLevel = new HitData.DamageTypes { m_blunt = CropBalance.BluntPerLevel };
            // Quality runs from 1 to 4, so the per-level damage, durability and recipe amounts
            // apply over three upgrades.
            shared.m_maxQuality = CropBalance.MaxQuality;
            float clubDurability = shared.m_maxDurability;
            shared.m_maxDurability = durability;
            shared.m_durabilityPerLevel = CropBalance.DurabilityPerLevel;
            // A default Attack replaces the Club's secondary attack.
            shared.m_secondaryAttack = new Attack();
            shared.m_attack.m_attackStamina = CropBalance.Stamina(index);
            shared.m_attack.m_staggerMultiplier = CropBalance.StaggerMultiplier(index);
            // The last hit of the primary attack chain deals twice the damage.
            shared.m_attack.m_lastChainDamageMultiplier = CropBalance.LastChainDamageMultiplier;
            shared.m_attackForce = CropBalance.Knockback(index);
            shared.m_blockPower = CropBalance.BlockArmor(index);
            shared.m_timedBlockBonus = CropBalance.ParryBonus;
            shared.m_deflectionForce = CropBalance.BlockForce(index);

            SE_RidingCropBleed bleed = null;
            // A tier with zero bleed gets no effect; when CreateBleed returns null, the attack
            // keeps the Club's status effect settings.
            if (bleedPerSecond > 0f)
            {
                bleed = CreateBleed(tier, bleedPerSecond);
                if (bleed != null)
                {
                    shared.m_attackStatusEffect = bleed;
                    // Chance 1 applies the bleed on every hit; the effect's own CanAdd and
                    // ResetTime decide whether it starts again.
                    shared.m_attackStatusEffectChance = 1f;
                }
            }

            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': blunt " + blunt.ToString("0.#") +
                           " (Club " + clubBlunt.ToString("0.#") + "), bleed " + bleedPerSecond.ToString("0.#") +
                           "/s for " + CropBalance.BleedDurationSeconds.ToString("0.#") + "s, +" + CropBalance.BluntPerLevel.ToString("0.#") +
                           " blunt per upgrade level (max quality " + CropBalance.MaxQuality + ": " + CropBalance.BluntAtQuality(index, CropBalance.MaxQuality).ToString("0.#") +
                           "), stagger " + CropBalance.Stagger(index).ToString("0.#") +
                           ", knockback " + CropBalance.Knockback(index).ToString("0.#") +
                           ", stamina " + CropBalance.Stamina(index).ToString("0.#") +
                           ", block armor " + CropBalance.BlockArmor(index).ToString("0.#") +
                           ", durability " + durability.ToString("0.#") + " (Club " + clubDurability.ToString("0.#") + ")");
            if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.ApplyBalance: returns {bleed} (line 255)");
            return bleed;
        }

        // A bleeding effect that plays as: Bleeding: N damage per second for 5 seconds.
        private static SE_RidingCropBleed CreateBleed(CropDef tier, float damagePerSecond)
        {
            // Any failure here costs the tier only its bleed: exceptions and a refused effect both
            // return null, and AddTier carries on.
            try
            {
                var bleed = ScriptableObject.CreateInstance<SE_RidingCropBleed>();
                bleed.name = "SE_" + tier.PrefabName + "_Bleed";
                // Configure derives the ticks and the lifetime from the rate: 12 per second over 5
                // s gives 5 ticks of 12 and a lifetime of 5.5 s.
                bleed.Configure(damagePerSecond, CropBalance.BleedDurationSeconds);
                bleed.m_name = "Bleeding";
                // With the '0.#' format, a rate of 12.5 reads 'Bleeding: 12.5 damage per second
                // for 5 seconds.'
                bleed.m_tooltip = "Bleeding: " + damagePerSecond.ToString("0.#") + " damage per second for " +
                                  CropBalance.BleedDurationSeconds.ToString("0.#") + " seconds.";
                // The effect must be accepted by KyStatusEffects before an attack uses it; a
                // refusal drops it.
                if (!KyStatusEffects.Add(bleed))
                {
                    ModLog.Warn("CropItems: KydlCore did not accept the bleed effect '" + bleed.name + "'; '" +
                                tier.PrefabName + "' will not make targets bleed.");
                    return null;
                }
                if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.CreateBleed: returns {bleed} (line 274)");
                return bleed;
            }
            catch (Exception ex)
            {
                ModLog.Error("CropItems: could not create the bleed effect for '" + tier.PrefabName + "': " + ex);
                return null;
            }
        }

        /// <summary>
        /// Hides the Club mesh by replacing each MeshFilter, inactive ones included, with a
        /// RidingCropVisual child that draws the bundle's mesh with this tier's texture.
        /// </summary>
        private static void ApplyVisuals(GameObject prefab, CropDef tier)
        {
            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            // Both arrays must be non-empty, because the new material copies the first renderer's
            // material.
            if (filters.Length == 0 || renderers.Length == 0)
            {
                ModLog.Error("CropItems: the cloned prefab for '" + tier.PrefabName + "' has no MeshFilter/MeshRenderer to swap.");
                return;
            }
            Texture2D albedo;
            if (!CropAssets.Albedos.TryGetValue(tier.AlbedoName, out albedo))
            {
                ModLog.Error("CropItems: texture '" + tier.AlbedoName + "' for '" + tier.PrefabName + "' is missing; visuals not applied.");
                return;
            }

            // Copying the Club's material keeps its shader and settings; one material is shared by
            // every visual of this tier.
            var material = new Material(renderers[0].sharedMaterial) { name = "RidingCropMaterial_" + tier.PrefabName };
            material.mainTexture = albedo;
            SetTexture(material, "_BumpMap", CropAssets.Normal, "_NORMALMAP");
            SetTexture(material, "_MetallicGlossMap", CropAssets.MetalGloss, "_METALLICGLOSSMAP");

            foreach (MeshFilter filter in filters)
            {
                MeshRenderer oldRenderer = filter.GetComponent<MeshRenderer>();
                // SetParent with false keeps the child at its parent's origin with no rotation
                // until ApplyAlignment places it.
                var visual = new GameObject("RidingCropVisual");
                visual.layer = filter.gameObject.layer;
                visual.transform.SetParent(filter.transform, false);
                visual.AddComponent<MeshFilter>().sharedMesh = CropAssets.Mesh;
                MeshRenderer renderer = visual.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new[] { material };
                // Shadow settings are carried over before the old renderer goes; a filter with no
                // renderer still gets a visual.
                if (oldRenderer != null)
                {
                    renderer.shadowCastingMode = oldRenderer.shadowCastingMode;
                    renderer.receiveShadows = oldRenderer.receiveShadows;
                    UnityEngine.Object.DestroyImmediate(oldRenderer);
                }
                // The filter is removed so the Club mesh is no longer drawn; only the new child
                // shows.
                UnityEngine.Object.DestroyImmediate(filter);
                Visuals.Add(visual.transform);
            }
            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': swapped " + filters.Length + " mesh(es), texture '" +
                           albedo.name + "'. Shader in use: " + material.shader.name);
        }

        /// <summary>
        /// Places every collected visual with the same rotation, scale and grip offset.
        /// </summary>
        private static void ApplyAlignment()
        {
            if (RuleLog.IsOn())
                ModLog.Verbose($"CropItems.ApplyAlignment: {Visuals.Count} visual(s), rotation=({RotationX}, {RotationY}, {RotationZ}) degrees, grip offset={GripOffset} m, scale={ModelScale}");
            Quaternion rotation = Quaternion.Euler(RotationX, RotationY, RotationZ);
            foreach (Transform visual in Visuals)
            {
                // Visuals whose object was destroyed compare equal to null in Unity and are
                // skipped.
                if (visual == null) continue;
                visual.localRotation = rotation;
                visual.localScale = Vector3.one * ModelScale;
                // The offset is rotated with the model, so the mesh moves 0.18 m along its own
                // down axis rather than the parent's.
                visual.localPosition = rotation * new Vector3(0f, -GripOffset, 0f);
            }
        }

        /// <summary>
        /// Fills one texture slot and toggles the shader keyword that goes with it.
        /// </summary>
        private static void SetTexture(Material material, string property, Texture2D texture, string keyword)
        {
            // A shader without the slot is left alone, keyword included.
            if (!material.HasProperty(property))
            {
                ModLog.Warn("CropItems: shader '" + material.shader.name + "' has no '" + property + "' slot; skipped.");
                return;
            }
            // A missing texture clears the slot and turns the keyword off, so no map copied from
            // the Club's material stays in the slot.
            if (texture == null)
            {
                material.SetTexture(property, null);
                material.DisableKeyword(keyword);
                if (RuleLog.IsOn()) ModLog.Verbose($"CropItems.SetTexture: returns (line 367) - inputs (material={material}, property={property}, texture={texture}, keyword={keyword})");
                return;
            }
            material.SetTexture(property, texture);
            material.EnableKeyword(keyword);
        }
    }
}
