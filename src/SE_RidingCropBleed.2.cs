using System;
using System.Collections.Generic;
using HarmonyLib;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop
{
    /// <summary>
    /// Bleed from a riding crop: deals <c>m_damagePerTick</c> every <c>m_tickInterval</c> seconds for
    /// <c>m_ticksTotal</c> ticks. The effect drives its own ticks from <see cref="UpdateStatusEffect" />.
    /// </summary>
    public class SE_RidingCropBleed : StatusEffect
    {
        /// <summary>Damage applied per tick, riding crops only.</summary>
        public float m_damagePerTick = 10f;

        /// <summary>Seconds between ticks.</summary>
        public float m_tickInterval = 1f;

        /// <summary>Ticks before the bleed expires.</summary>
        public int m_ticksTotal = 5;

        /// <summary>Seconds until the next tick.</summary>
        private float _tickTimer;

        /// <summary>Ticks applied so far.</summary>
        private int _ticksDone;

        /// <summary>
        /// Who dealt the bleed; set by <see cref="SetAttacker" /> and credited on every tick.
        /// </summary>
        private Character _attacker;

        /// <summary>
        /// True while the bleed still has ticks left. Distinct from <c>IsActive()</c>, which stays true until the TTL
        /// runs out. Built on ticks, not on <c>TimeSinceStart</c>.
        /// </summary>
        private bool IsBleeding => _ticksDone < m_ticksTotal;

        /// <summary>
        /// Records who landed the hit, so each tick credits its damage to them.
        /// </summary>
        public override void SetAttacker(Character attacker)
        {
            base.SetAttacker(attacker);
            _attacker = attacker;
        }

        /// <summary>Sets one-second ticks that deal the given damage per second for the given duration.</summary>
        /// <param name="damagePerSecond">How much damage to deal per second.</param>
        /// <param name="durationSeconds">How long the bleed lasts, in seconds.</param>
        public void Configure(float damagePerSecond, float durationSeconds)
        {
            m_tickInterval = 1f;
            m_damagePerTick = damagePerSecond * m_tickInterval;
            m_ticksTotal = Mathf.Max(1, Mathf.RoundToInt(durationSeconds / m_tickInterval));
            // Half a tick of slack after the last tick.
            m_ttl = m_ticksTotal * m_tickInterval + 0.5f * m_tickInterval;
        }

        public override void Setup(Character character)
        {
            base.Setup(character);
            _tickTimer = m_tickInterval; // The first tick lands one interval after the hit.
            _ticksDone = 0;
            ModLog.Verbose("[bleed] '" + name + "' started on '" + (character != null ? character.name : "null") + "': " + m_damagePerTick.ToString("0.#") + " x " + m_ticksTotal);
        }

        /// <summary>
        /// Re-application. A new hit only restarts a bleed that has already run out of ticks;
        /// otherwise the running bleed keeps going unchanged.
        /// </summary>
        public override void ResetTime()
        {
            if (IsBleeding)
            {
                ModLog.Verbose("[bleed] '" + name + "' hit again while bleeding: ignored.");
                return;
            }

            base.ResetTime();
            _ticksDone = 0;
            _tickTimer = m_tickInterval;
        }

        /// <summary>Refuses the bleed while the character is still bleeding from any crop tier, so a re-hit
        /// does not stack a fresh full-duration effect.</summary>
        public override bool CanAdd(Character character)
        {
            if ((UnityEngine.Object)character == (UnityEngine.Object)null)
            {
                return base.CanAdd(character);
            }

            SEMan seMan = character.GetSEMan();
            List<StatusEffect> list = seMan != null ? seMan.GetStatusEffects() : null;
            if (list != null)
            {
                foreach (StatusEffect effect in list)
                {
                    if (effect is SE_RidingCropBleed bleed && bleed.IsBleeding)
                    {
                        ModLog.Verbose("[bleed] '" + name + "' not applied to '" + ((UnityEngine.Object)character).name + "': '" + bleed.name + "' is still bleeding.");
                        return false;
                    }
                }
            }

            return base.CanAdd(character);
        }

        /// <summary>
        /// Applies the ticks with the time the game actually steps. The parent keeps running its own
        /// update and the TTL. Damage goes through Character.ApplyDamage.
        /// </summary>
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            if (m_character == null || _ticksDone >= m_ticksTotal)
            {
                return;
            }

            _tickTimer -= dt;
            if (_tickTimer > 0f)
            {
                return;
            }

            _tickTimer += m_tickInterval;
            _ticksDone++;
            if (ModSettings.DebugOn)
            {
                ModLog.Verbose("[bleed] '" + name + "' tick " + _ticksDone + "/" + m_ticksTotal + " on '" + m_character.name + "' for " + m_damagePerTick.ToString("0.#"));
            }

            var hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_damage.m_damage = m_damagePerTick;
            hit.m_hitType = HitData.HitType.Undefined;
            if (_attacker != null)
            {
                // Credits the tick's damage to whoever applied the bleed.
                hit.SetAttacker(_attacker);
            }

            m_character.ApplyDamage(hit, true, false, HitData.DamageModifier.Normal);
        }
    }
}
