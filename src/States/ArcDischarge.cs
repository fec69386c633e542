/*
 * Runs the secondary skill as a short state: play a gesture, fire once at 30% of the duration, and
 * return to main. Fire plays the sound, muzzle flash and a local bolt on every peer that runs the
 * state. Only on the server does it search a narrow cone for the best enemy in line of sight and
 * send a chaining lightning orb at it. OnExit fires if the state is cut short before the firing
 * point.
 */
using ProtogenMod.Survivor;
using RoR2;
using RoR2.Orbs;
using System.Collections.Generic;
using System.Linq;
using ProtogenMod.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace ProtogenMod.States
{
    // Secondary: instant lightning-orb zap that chains between enemies.
    public class ArcDischarge : ProtogenSkillState
    {
        public static float baseDuration = 0.5f;
        public static float searchRange = 50f;
        public static float searchAngle = 30f;
        public static float bounceRange = 26f;

        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Higher attack speed shortens the state; e.g. attack speed 2 gives 0.25 s, firing at
            // 0.075 s.
            this.duration = baseDuration / this.attackSpeedStat;
            base.StartAimMode(2f, false);
            // The gesture lasts 1.5 times the state, but never less than 0.45 s, so it stays
            // readable at high attack speed.
            this.Anim?.PlayGesture(ProtogenAnimator.Gesture.Zap, Mathf.Max(0.45f, this.duration * 1.5f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!this.fired && base.fixedAge >= this.duration * 0.3f)
            {
                this.Fire();
            }
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The fired flag makes Fire run exactly once, whether from FixedUpdate or from here
            // when the state is interrupted early.
            if (!this.fired)
            {
                this.Fire();
            }
            base.OnExit();
        }

        private void Fire()
        {
            this.fired = true;
            Ray aim = base.GetAimRay();
            Vector3 muzzle = base.ChildPosition("HandL", aim.origin);

            Util.PlaySound(Assets.ProtoVfx.ZapSound, base.gameObject);
            if (Assets.ProtoVfx.zapMuzzle)
            {
                EffectManager.SimpleMuzzleFlash(Assets.ProtoVfx.zapMuzzle, base.gameObject, "HandL", false);
            }

            // Local impact bolt for feedback on every client.
            LocalZap.Spawn(muzzle, aim.GetPoint(Mathf.Min(8f, searchRange)), 0.16f);

            // Everything above is cosmetic; target selection and the damaging orb are created only
            // on the server.
            if (!NetworkServer.active)
            {
                return;
            }

            // The search needs line of sight and a 30 degree cone within 50 m, and ranks by both
            // distance and angle. The first result is the best-scored enemy, and the caster itself
            // is filtered out.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(base.GetTeam()),
                filterByLoS = true,
                filterByDistinctEntity = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = searchRange,
                maxAngleFilter = searchAngle,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            HurtBox target = search.GetResults().FirstOrDefault();
            if (!target)
            {
                return;
            }

            float bounceDamage = this.damageStat * ProtoConfig.secondaryDamage.Value;
            // The config sets the total number of targets, so bouncesRemaining is one fewer: 4
            // targets means 3 bounces. A config of 0 or less still hits the first target. A
            // per-bounce coefficient of 1 keeps full damage on every hop.
            OrbManager.instance.AddOrb(new LightningOrb
            {
                origin = muzzle,
                target = target,
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                damageValue = bounceDamage,
                isCrit = base.RollCrit(),
                bouncesRemaining = Mathf.Max(0, ProtoConfig.secondaryTargets.Value - 1),
                bouncedObjects = new List<HealthComponent>(),
                procCoefficient = 0.8f,
                range = bounceRange,
                damageCoefficientPerBounce = 1f,
                speed = 140f,
                lightningType = LightningOrb.LightningType.Ukulele,
                damageColorIndex = DamageColorIndex.Default,
                damageType = Damage(DamageType.Stun1s, DamageSource.Secondary)
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
