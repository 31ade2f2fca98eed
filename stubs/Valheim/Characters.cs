// Stands in for the game's characters and status effects: health, the status effect manager,
// the right-hand item, the local player's inventory and skills. No movement, combat or network.
using System.Collections.Generic;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    protected Character m_character;
    protected float m_time;

    public virtual void Setup(Character character) { m_character = character; }
    public virtual void SetAttacker(Character attacker) { }
    public virtual void ResetTime() { m_time = 0f; }
    public virtual bool CanAdd(Character character) { return true; }
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() { return m_ttl > 0f && m_time > m_ttl; }
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public List<StatusEffect> GetStatusEffects() { return m_statusEffects; }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        StatusEffect held = m_statusEffects.Find(se => se.name == statusEffect.name);
        if (held != null)
        {
            if (resetTime) held.ResetTime();
            return held;
        }
        if (!statusEffect.CanAdd(m_character)) return null;
        StatusEffect copy = Object.Instantiate(statusEffect);
        copy.name = statusEffect.name;
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        return copy;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) se.UpdateStatusEffect(dt);
        foreach (StatusEffect se in m_statusEffects.FindAll(se => se.IsDone()))
        {
            m_statusEffects.Remove(se);
            Object.Destroy(se);
        }
    }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    public HitData m_lastHit;
    private float m_currentHealth;
    private SEMan m_seman;

    protected virtual void Awake()
    {
        m_currentHealth = m_health;
        m_seman = new SEMan(this);
    }

    private void Update() { m_seman.Update(Time.deltaTime); }

    public float GetHealth() { return m_currentHealth; }
    public SEMan GetSEMan() { return m_seman; }
    public Vector3 GetCenterPoint() { return transform.position + new Vector3(0f, 1f, 0f); }

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        // Health falls by the raw total here, with no resistances, death or floor at zero, unlike
        // the game.
        m_currentHealth -= hit.GetTotalDamage();
        m_lastHit = hit;
    }
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;

    public Inventory GetInventory() { return m_inventory; }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // Every item goes to the right hand here, while the game places an item by its type.
        m_rightItem = item;
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private readonly Skills m_skills = new Skills();

    protected override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
    }

    public Skills GetSkills() { return m_skills; }
}
