// Stands in for the game's own content, as far as the mod uses it: the Club with its model and
// sounds, the two Club sound prefabs, three crafting stations and the resources the crops cost.
// The prefabs live under one inactive container, out of the running scene.
using System.Collections.Generic;
using UnityEngine;

internal static class VanillaPrefabs
{
    private static readonly string[] ResourceItems =
    {
        "LeatherScraps", "Resin", "Wood", "DeerHide", "Bronze", "FineWood", "BjornHide", "SurtlingCore", "RoundLog", "WolfPelt",
        "Obsidian", "LoxPelt", "Tar", "ElderBark", "AskHide", "CharredBone", "Blackwood", "MooseHide", "SealHide", "Frostwood"
    };

    private static Transform s_container;
    private static List<GameObject> s_made;

    internal static List<GameObject> Build()
    {
        var container = new GameObject("_VanillaPrefabs") { hideFlags = HideFlags.HideAndDontSave };
        container.SetActive(false);
        s_container = container.transform;
        s_made = new List<GameObject>();

        GameObject swing = Sound("sfx_club_swing"), hit = Sound("sfx_club_hit"), vfx = Make("vfx_clubhit");
        GameObject prefab = Item("Club", "$item_club");
        ItemDrop.ItemData.SharedData club = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        club.m_description = "$item_club_description";
        club.m_icons = new[] { new Sprite { name = "club_icon" } };
        club.m_skillType = Skills.SkillType.Clubs;
        club.m_maxQuality = 4;
        club.m_damages = new HitData.DamageTypes { m_blunt = 12f };
        club.m_damagesPerLevel = new HitData.DamageTypes { m_blunt = 6f };
        club.m_attack = new Attack { m_attackStamina = 10f, m_staggerMultiplier = 1f, m_lastChainDamageMultiplier = 2f };
        club.m_secondaryAttack = new Attack { m_attackStamina = 15f, m_staggerMultiplier = 2f };
        club.m_attackForce = 50f;
        club.m_blockPower = 10f;
        club.m_deflectionForce = 20f;
        club.m_triggerEffect = Effects(swing);
        club.m_hitEffect = Effects(vfx, hit);
        club.m_hitTerrainEffect = Effects(vfx, hit);
        var model = new GameObject("model");
        model.transform.SetParent(prefab.transform, false);
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "club" };
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader("Custom/Creature", "_BumpMap", "_MetallicGlossMap"));

        foreach (string station in new[] { "piece_workbench", "forge", "blackforge" }) Make(station).AddComponent<CraftingStation>();
        // Each resource gets only a name and a display name, with none of the icons, weights or
        // stack sizes the game's items carry.
        foreach (string resource in ResourceItems) Item(resource, "$item_" + resource.ToLowerInvariant());
        return s_made;
    }

    private static GameObject Make(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(s_container, false);
        s_made.Add(go);
        return go;
    }

    private static GameObject Item(string name, string displayName)
    {
        GameObject go = Make(name);
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = go;
        drop.m_itemData.m_shared.m_name = displayName;
        return go;
    }

    private static GameObject Sound(string name)
    {
        GameObject go = Make(name);
        go.AddComponent<AudioSource>();
        // AudioClip.Create with no data set gives 4410 silent samples, 0.1 s at 44100 Hz, where
        // the game's Club sounds hold real audio.
        go.AddComponent<ZSFX>().m_audioClips = new[] { AudioClip.Create(name, 4410, 1, 44100, false) };
        return go;
    }

    private static EffectList Effects(params GameObject[] prefabs)
    {
        var list = new EffectList { m_effectPrefabs = new EffectList.EffectData[prefabs.Length] };
        for (int i = 0; i < prefabs.Length; i++) list.m_effectPrefabs[i] = new EffectList.EffectData { m_prefab = prefabs[i] };
        return list;
    }
}
