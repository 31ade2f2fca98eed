/*
 * Applies bleed damage as a status effect. Configure turns a rate and a duration into whole
 * one-second ticks, Setup starts the count when the effect lands, and UpdateStatusEffect spends
 * the ticks as untyped hits credited to the attacker stored by SetAttacker. IsBleeding ties CanAdd
 * and ResetTime together: while any crop bleed on the holder still has ticks left, new hits
 * neither add nor restart one. The half second of lifetime past the last tick is the window in
 * which a hit restarts a finished bleed.
 */
using KydlCore.Common;
using KydlCore.Features.Diagnostics.Contracts;
using RidingCrop.Core;
using UnityEngine;

namespace RidingCrop
{
    // A bleeding status effect: one tick of untyped damage a second until the ticks are
    // done. While a bleed is running on the holder, a new hit neither restarts it nor
    // stacks a second one.
#pragma warning disable 1591
    public class SE_RidingCropBleed : StatusEffect
    {
        /// <summary>
        /// Defaults until Configure overwrites them.
        /// </summary>
        public float m_damagePerTick = 10f;
        public float m_tickInterval = 1f;
        public int m_ticksTotal = 5;   // 5 ticks of 1 s

        /// <summary>
        /// Seconds until the next tick; it may go slightly negative before it is topped up.
        /// </summary>
        private float _tickTimer;
        private int _ticksDone;       // ticks already dealt this hold
        private Character _attacker;  // set by the hit path when known

        /// <summary>
        /// True until every tick has been dealt, even while the lifetime still has some grace left.
        /// </summary>
        private bool IsBleeding { get { return _ticksDone < m_ticksTotal; } }

        // Remembers who landed the strike, so the ticks are credited to the attacker.
        public override void SetAttacker(Character attacker)
        {
            if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.SetAttacker(attacker={attacker})");
            base.SetAttacker(attacker);
            _attacker = attacker;
        }

        // A whole number of ticks (at least one) and 0.5 s of grace past the last tick.
        public void Configure(float damagePerSecond, float durationSeconds)
        {
            if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.Configure(damagePerSecond={damagePerSecond}, durationSeconds={durationSeconds})");
            m_tickInterval = 1f;
            m_damagePerTick = damagePerSecond * m_tickInterval;
            // RoundToInt picks the nearest whole tick count and Max keeps at least one: 0.3 s
            // still gives one tick and a lifetime of 1.5 s.
            m_ticksTotal = Mathf.Max(1, Mathf.RoundToInt(durationSeconds / m_tickInterval));
            m_ttl = m_ticksTotal * m_tickInterval + 0.5f * m_tickInterval;
        }

        public override void Setup(Character character)
        {
            base.Setup(character);
            // The first tick comes one interval after the effect lands, not at once.
            _tickTimer = m_tickInterval;
            _ticksDone = 0;
            ModLog.Verbose("[bleed] '" + name + "' started on '" +
                      (character != null ? character.name : "null") + "': " + m_damagePerTick.ToString("0.#") + " x " + m_ticksTotal);
            // The recorder closure reads the live fields, so each read shows the current tick
            // count and timer.
            if (character != null)
                FlightRecorder.Track(character, "RidingCropBleed", () =>
                    "bleed " + name + ": " + _ticksDone + "/" + m_ticksTotal + " ticks of " +
                    m_damagePerTick.ToString("0.#") + " damage, next tick in " +
                    _tickTimer.ToString("0.0") + " s, attacker=" +
                    (_attacker != null ? _attacker.name : "<none>"));
        }

        // A hit landing while the target still bleeds is ignored; on a target that is not
        // bleeding anymore it restarts the whole hold.
        public override void ResetTime()
        {
            // With ticks left, the hit is dropped without extending the lifetime; otherwise the
            // lifetime and the tick count start over.
            if (IsBleeding) { ModLog.Verbose("[bleed] '" + name + "' hit again while bleeding: ignored."); return; }
            base.ResetTime();
            _ticksDone = 0;
            _tickTimer = m_tickInterval;
        }

        // Refused while another bleed of this class is still bleeding on the holder.
        public override bool CanAdd(Character character)
        {
            if (character == null) { bool cAddPlain = base.CanAdd(character); if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.CanAdd: returns {cAddPlain} (line 80)"); return cAddPlain; }
            var seMan = character.GetSEMan();
            var list = seMan?.GetStatusEffects();
            if (list != null)
                foreach (StatusEffect se in list)
                {
                    // A crop bleed from any tier counts, so a second crop cannot stack its bleed
                    // on a target that is still bleeding.
                    if (se is SE_RidingCropBleed ours && ours.IsBleeding)
                    { ModLog.Verbose("[bleed] '" + name + "' not applied to '" + character.name +
                              "': '" + ours.name + "' is still bleeding."); return false; }
                }
            bool cAdd = base.CanAdd(character);
            if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.CanAdd: returns {cAdd} (line 98)");
            return cAdd;
        }

        // The drain: on the timer's turn a hit damages the holder (the attacker credited).
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // The base update runs first on every call; ticks stop once the count is reached, even
            // while the lifetime runs on.
            if (m_character == null || _ticksDone >= m_ticksTotal)
            { if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.UpdateStatusEffect: returns (line 106) - inputs (dt={dt})"); return; }   // no holder, or the drain is over
            _tickTimer -= dt;
            if (_tickTimer > 0f)
            { if (RuleLog.IsOn()) ModLog.Verbose($"SE_RidingCropBleed.UpdateStatusEffect: returns (line 112) - inputs (dt={dt})"); return; }
            // Adding the interval instead of resetting keeps the overshoot, so a timer at -0.02
            // becomes 0.98. A call deals at most one tick, however large dt is.
            _tickTimer += m_tickInterval;
            _ticksDone++;
            if (ModSettings.DebugOn)
                ModLog.Verbose("[bleed] '" + name + "' tick " + _ticksDone + "/" + m_ticksTotal +
                          " on '" + m_character.name + "' for " + m_damagePerTick.ToString("0.#"));
            var hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            // Damage goes in the plain damage field rather than a typed one.
            hit.m_damage.m_damage = m_damagePerTick;         // untyped damage
            hit.m_hitType = HitData.HitType.Undefined;
            // Without a stored attacker, the hit carries none.
            if (_attacker != null)
                hit.SetAttacker(_attacker);
            m_character.ApplyDamage(hit, true, false);
        }
    }
#pragma warning restore 1591
}
