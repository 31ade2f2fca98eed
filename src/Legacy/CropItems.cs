using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop.Legacy
{
    /// <summary>Registers every tier of the riding crop family with Jotunn.</summary>
    internal static class CropItems
    {
        /// <summary>Grip rotation, in degrees, so a wielded crop is held horizontally.</summary>
        private const float RotationX = 270f;

        /// <summary>Grip rotation, in degrees, about the blade axis after the X rotation.</summary>
        private const float RotationY = 180f;

        /// <summary>Spin about the blade axis; 0 leaves the head in the height of the Club.</summary>
        private const float RotationZ = 0f;

        /// <summary>Metres by which the crop rides clear of the hand, along the blade axis.</summary>
        private const float GripOffset = 0.18f;

        /// <summary>Uniform scale of the visual, 1 = the size in the asset bundle.</summary>
        private const float ModelScale = 1f;

        /// <summary>Roll, in degrees, of the item icon, so the long, flat crop lies diagonally.</summary>
        private const float IconTiltDegrees = 45f;

        /// <summary>Highest quality a crop can be upgraded to.</summary>
        private const int MaxQuality = 4;

        /// <summary>Seconds a bleed lasts.</summary>
        private const float BleedSeconds = 5f;

        private static readonly List<Transform> Visuals = new List<Transform>();

        /// <summary>Every item registered by this mod, so the debug commands can reach them.</summary>
        internal static List<CustomItem> Items { get; } = new List<CustomItem>();

        internal static void AddAll()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= AddAll;
            for (var i = 0; i < CropTable.All.Length; i++)
            {
                try
                {
                    AddTier(CropTable.All[i], i);
                }
                catch (Exception exc)
                {
                    ModLog.Error("CropItems: could not add '" + CropTable.All[i].PrefabName + "': " + exc);
                }
            }

            ApplyAlignment();
            if (Items.Count < CropTable.All.Length)
            {
                ModLog.Error("CropItems: Riding Crop family INCOMPLETE: only " + Items.Count + " of " + CropTable.All.Length + " item(s) registered. See the errors above.");
            }
            else
            {
                ModLog.Info("CropItems: Riding Crop family registered: " + Items.Count + " of " + CropTable.All.Length + " item(s).");
            }
        }

        /// <summary>Maps a tier's station to the Jotunn vanilla crafting-station key <see cref="T:Jotunn.Configs.CraftingStations" />.</summary>
        private static string StationName(CropStation station)
        {
            switch (station)
            {
                case CropStation.Forge:
                    return CraftingStations.Forge;
                case CropStation.BlackForge:
                    return CraftingStations.BlackForge;
                default:
                    return CraftingStations.Workbench;
            }
        }

        private static void AddTier(CropDef tier, int index)
        {
            if (!CropAssets.Albedos.ContainsKey(tier.AlbedoName))
            {
                ModLog.Error("CropItems: skipping '" + tier.PrefabName + "' (tier " + index + "): texture '" + tier.AlbedoName + "' is not in the asset bundle.");
                return;
            }

            var requirements = Enumerable.Select(tier.Ingredients, i => new RequirementConfig(i.Item, i.Amount, i.UpgradeAmount, true)).ToArray();
            var config = new ItemConfig
            {
                Name = tier.DisplayName,
                Description = tier.Description,
                CraftingStation = StationName(tier.Station),
                MinStationLevel = tier.StationLevel,
                Requirements = requirements
            };
            var item = new CustomItem(tier.PrefabName, "Club", config);
            if (item.ItemPrefab == null)
            {
                ModLog.Error("CropItems: could not clone vanilla prefab 'Club'. '" + tier.PrefabName + "' not added.");
                return;
            }

            ApplyVisuals(item.ItemPrefab, tier);
            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': station " + tier.Station + " level " + tier.StationLevel + " (quality 1), ingredients: " + string.Join(", ", Enumerable.Select(requirements, r => r.Amount + " " + r.Item + " (+" + r.AmountPerLevel + "/upgrade)")));
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            // The crop trains its own skill when that was registered, otherwise it keeps the Club's.
            if (CropSkill.Type != 0)
            {
                shared.m_skillType = CropSkill.Type;
            }

            // Status effects must be registered before being assigned, so the effect is built first.
            SE_RidingCropBleed bleed = ApplyBalance(shared, tier, index);
            CropSounds.Apply(shared);
            ItemManager.Instance.AddItem(item);
            Items.Add(item);
            RenderIcon(item, shared, bleed, tier);
            ModLog.Verbose("CropItems: '" + tier.DisplayName + "' (" + tier.PrefabName + ") registered as tier " + index);
        }

        /// <summary>
        /// Prerenders the item's icon with its real material and normal map, for the correct orientation.
        /// If the render is not there the crop keeps the Club's icon, which is already readable, and only the
        /// grid icon is affected, so a failure here never fails the crop itself.
        /// </summary>
        private static void RenderIcon(CustomItem item, ItemDrop.ItemData.SharedData shared, SE_RidingCropBleed bleed, CropDef tier)
        {
            GameObject source = null;
            try
            {
                // Renders the Riding Crop visual, since the grid icon shows the item the way it is carried.
                // If the temporary object cannot be built, the cloned prefab is rendered as a safety net: it still
                // carries the Riding Crop mesh at that point, because nothing in this method has altered it.
                source = CreateIconSource(item.ItemPrefab) ?? item.ItemPrefab;
                var request = new RenderManager.RenderRequest(source)
                    {
                        Width = 128,
                        Height = 128,
                        Rotation = Quaternion.Euler(0f, 0f, IconTiltDegrees),
                        // Rendered fresh rather than taken from the render cache.
                        UseCache = false
                    };
                Sprite icon = RenderManager.Instance.Render(request);
                if (icon != null)
                {
                    shared.m_icons = new[] { icon };
                    if (bleed != null)
                    {
                        bleed.m_icon = icon;
                    }

                    // The skill config defines no icon of its own; the first rendered crop icon is used for it.
                    if (CropSkill.Config != null && CropSkill.Config.Icon == null)
                    {
                        CropSkill.Config.Icon = icon;
                    }

                    ModLog.Verbose("CropItems: '" + tier.PrefabName + "' icon rendered (tilt " + IconTiltDegrees + " degrees)");
                }
                else
                {
                    ModLog.Warn("CropItems: icon render returned nothing; '" + tier.PrefabName + "' keeps the Club's icon.");
                }
            }
            catch (Exception exc)
            {
                // A render failure must not fail the crop.
                ModLog.Warn("CropItems: icon render failed; '" + tier.PrefabName + "' keeps the Club's icon. " + exc.Message);
            }
            finally
            {
                // The temporary source is no longer needed once the render is complete.
                if (source != null && source != item.ItemPrefab)
                {
                    UnityEngine.Object.DestroyImmediate(source);
                }
            }
        }

        /// <summary>
        /// Builds a temporary object from the Riding Crop mesh alone, coloured the way the cloned
        /// visual is, for the icon. Returns null when the mesh is unavailable; the caller keeps the
        /// cloned item rather than losing the icon.
        /// </summary>
        private static GameObject CreateIconSource(GameObject itemPrefab)
        {
            var visual = Enumerable.FirstOrDefault(itemPrefab.GetComponentsInChildren<MeshRenderer>(true), r => r.gameObject.name == "RidingCropVisual");
            if (visual == null || CropAssets.Mesh == null)
            {
                return null;
            }

            var source = new GameObject("RidingCropIconSource");
            source.AddComponent<MeshFilter>().sharedMesh = CropAssets.Mesh;
            source.AddComponent<MeshRenderer>().sharedMaterial = visual.sharedMaterial;
            return source;
        }

        /// <summary>Rewrites the Club's attack and defence for a tier: damage, bleed, durability and stamina cost.</summary>
        private static SE_RidingCropBleed ApplyBalance(ItemDrop.ItemData.SharedData shared, CropDef tier, int index)
        {
            float blunt = CropBalance.Blunt(index);
            float bleedPerSecond = CropBalance.BleedPerSecond(index);
            float durability = CropBalance.Durability(index);

            float vanillaBlunt = shared.m_damages.m_blunt;
            shared.m_damages = new HitData.DamageTypes { m_blunt = blunt };
            // Quality grows the blunt damage, up to MaxQuality.
            shared.m_damagesPerLevel = new HitData.DamageTypes { m_blunt = CropBalance.BluntPerLevel };
            shared.m_maxQuality = MaxQuality;

            float vanillaDurability = shared.m_maxDurability;
            shared.m_maxDurability = durability;
            shared.m_durabilityPerLevel = CropBalance.DurabilityPerLevel;
            shared.m_secondaryAttack = new Attack();

            shared.m_attack.m_attackStamina = CropBalance.Stamina(index);
            shared.m_attack.m_staggerMultiplier = CropBalance.StaggerMultiplier(index);
            shared.m_attack.m_lastChainDamageMultiplier = 2f;
            shared.m_attackForce = CropBalance.Knockback(index);
            shared.m_blockPower = CropBalance.BlockArmor(index);
            shared.m_timedBlockBonus = 2f;
            shared.m_deflectionForce = CropBalance.BlockForce(index);

            SE_RidingCropBleed bleed = null;
            if (bleedPerSecond > 0f)
            {
                bleed = CreateBleed(tier, bleedPerSecond);
                if (bleed != null)
                {
                    shared.m_attackStatusEffect = bleed;
                    shared.m_attackStatusEffectChance = 1f;
                }
            }

            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': blunt " + blunt.ToString("0.#") + " (Club " + vanillaBlunt.ToString("0.#") + "), bleed " + bleedPerSecond.ToString("0.#") + "/s for " + BleedSeconds.ToString("0.#") + "s, +" + CropBalance.BluntPerLevel.ToString("0.#") + " blunt per upgrade level (max quality " + MaxQuality + ": " + CropBalance.BluntAtQuality(index, MaxQuality).ToString("0.#") + "), stagger " + CropBalance.Stagger(index).ToString("0.#") + ", knockback " + CropBalance.Knockback(index).ToString("0.#") + ", stamina " + CropBalance.Stamina(index).ToString("0.#") + ", block armor " + CropBalance.BlockArmor(index).ToString("0.#") + ", durability " + durability.ToString("0.#") + " (Club " + vanillaDurability.ToString("0.#") + ")");
            return bleed;
        }

        /// <summary>
        /// Builds the tier's bleed effect and registers it with Jotunn. Returns null when that fails;
        /// the crop then hits without making targets bleed.
        /// </summary>
        private static SE_RidingCropBleed CreateBleed(CropDef tier, float damagePerSecond)
        {
            try
            {
                var bleed = ScriptableObject.CreateInstance<SE_RidingCropBleed>();
                bleed.name = "SE_" + tier.PrefabName + "_Bleed";
                bleed.Configure(damagePerSecond, BleedSeconds);
                bleed.m_name = "Bleeding";
                bleed.m_tooltip = "Bleeding: " + damagePerSecond.ToString("0.#") + " damage per second for " + BleedSeconds.ToString("0.#") + " seconds.";
                if (!ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(bleed, false)))
                {
                    ModLog.Warn("CropItems: Jotunn did not accept the bleed effect '" + bleed.name + "'; '" + tier.PrefabName + "' will not make targets bleed.");
                    return null;
                }

                return bleed;
            }
            catch (Exception exc)
            {
                ModLog.Error("CropItems: could not create the bleed effect for '" + tier.PrefabName + "': " + exc);
                return null;
            }
        }

        /// <summary>
        /// Replaces every mesh of the cloned Club with the crop mesh and the tier texture.
        /// </summary>
        private static void ApplyVisuals(GameObject prefab, CropDef tier)
        {
            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            if (filters.Length == 0 || renderers.Length == 0)
            {
                ModLog.Error("CropItems: the cloned prefab for '" + tier.PrefabName + "' has no MeshFilter/MeshRenderer to swap.");
                return;
            }

            if (!CropAssets.Albedos.TryGetValue(tier.AlbedoName, out Texture2D albedo))
            {
                ModLog.Error("CropItems: texture '" + tier.AlbedoName + "' for '" + tier.PrefabName + "' is missing; visuals not applied.");
                return;
            }

            var sharedMaterial = new Material(renderers[0].sharedMaterial);
            sharedMaterial.name = "RidingCropMaterial_" + tier.PrefabName;
            sharedMaterial.mainTexture = albedo;
            SetTexture(sharedMaterial, "_BumpMap", CropAssets.Normal, "_NORMALMAP");
            SetTexture(sharedMaterial, "_MetallicGlossMap", CropAssets.MetalGloss, "_METALLICGLOSSMAP");

            foreach (MeshFilter filter in filters)
            {
                MeshRenderer sourceRenderer = filter.GetComponent<MeshRenderer>();
                var visual = new GameObject("RidingCropVisual");
                visual.layer = filter.gameObject.layer;
                visual.transform.SetParent(filter.transform, false);
                visual.AddComponent<MeshFilter>().sharedMesh = CropAssets.Mesh;
                MeshRenderer renderer = visual.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new[] { sharedMaterial };
                if (sourceRenderer != null)
                {
                    renderer.shadowCastingMode = sourceRenderer.shadowCastingMode;
                    renderer.receiveShadows = sourceRenderer.receiveShadows;
                    UnityEngine.Object.DestroyImmediate(sourceRenderer);
                }

                UnityEngine.Object.DestroyImmediate(filter);
                Visuals.Add(visual.transform);
            }

            ModLog.Verbose("CropItems: '" + tier.PrefabName + "': swapped " + filters.Length + " mesh(es), texture '" + albedo.name + "'. Shader in use: " + sharedMaterial.shader.name);
        }

        private static void ApplyAlignment()
        {
            Quaternion grip = Quaternion.Euler(RotationX, RotationY, RotationZ);
            foreach (Transform visual in Visuals)
            {
                if (visual == null)
                {
                    continue;
                }

                visual.localRotation = grip;
                visual.localScale = Vector3.one * ModelScale;
                visual.localPosition = grip * new Vector3(0f, -GripOffset, 0f);
            }
        }

        /// <summary>Binds one texture map when the shader exposes that slot, switching its keyword on or off.</summary>
        private static void SetTexture(Material material, string property, Texture2D texture, string keyword)
        {
            if (!material.HasProperty(property))
            {
                ModLog.Warn("CropItems: shader '" + material.shader.name + "' has no '" + property + "' slot; skipped.");
                return;
            }

            if (texture == null)
            {
                material.SetTexture(property, null);
                material.DisableKeyword(keyword);
                return;
            }

            material.SetTexture(property, texture);
            material.EnableKeyword(keyword);
        }
    }
}
