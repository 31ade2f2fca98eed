// Stands in for the game's item, damage, skill and crafting classes: they hold their data.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public float m_attackForce = 30f;
            public float m_blockPower = 10f;
            public float m_timedBlockBonus = 1.5f;
            public float m_deflectionForce;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public EffectList m_startEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_hitTerrainEffect = new EffectList();
        }
    }
}

[Serializable]
public class Attack
{
    public float m_attackStamina = 20f;
    public float m_staggerMultiplier = 1f;
    public float m_lastChainDamageMultiplier = 2f;
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public HitType m_hitType;
    private Character m_attacker;

    public enum HitType { Undefined, EnemyHit, PlayerHit }

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        // As in the game, chop and pickaxe damage (trees and rocks) do not count against a character.
        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }
    }

    /// <summary>
    /// The game keeps the attacker's network id and looks the character up again in GetAttacker,
    /// while this stub holds the Character reference itself.
    /// </summary>
    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public Character GetAttacker() { return m_attacker; }
    public float GetTotalDamage() { return m_damage.GetTotalDamage(); }
}

public class Skills
{
    public enum SkillType { None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8, ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14 }

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    /// <summary>
    /// Nothing here ever fills m_levels, so every skill reads 0, whereas the game's levels rise
    /// with use.
    /// </summary>
    public float GetSkillLevel(SkillType type) { return m_levels.TryGetValue(type, out float level) ? level : 0f; }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        var item = new ItemDrop.ItemData { m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = prefab, m_stack = amount, m_quality = 1 };
        m_inventory.Add(item);
        return item;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;

        public int GetAmount(int qualityLevel) { return qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel; }
    }
}

public class CraftingStation : MonoBehaviour { }

public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same value on every run.
    public static int GetStableHashCode(this string str)
    {
        // The game's GetStableHashCode uses another formula, so values made here differ from the
        // game's for the same string.
        uint hash = 2166136261;
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}
