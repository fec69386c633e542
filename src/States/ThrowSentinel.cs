/*
 * Runs the special skill: after a short windup it throws the Arc Sentinel projectile from the left
 * hand along the aim ray, then returns to main. Attack speed shortens the state at half strength.
 * Sound and muzzle flash play on every peer, while only the authority spawns the projectile;
 * OnExit throws if the state ends first.
 */
using ProtogenMod.Survivor;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ProtogenMod.States
{
    // Special: hurl the Arc Sentinel along the aim ray. It seeks targets, zaps,
    // and detonates in an area blast on expiry.
    public class ThrowSentinel : ProtogenSkillState
    {
        public static float baseDuration = 0.65f;
        public static float fireFraction = 0.42f;

        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed counts at half rate and never slows the throw: speed 1 gives 0.65 s,
            // and speed 3 gives a divisor of 2 and 0.325 s.
            this.duration = baseDuration / Mathf.Max(1f, this.attackSpeedStat * 0.5f + 0.5f);
            base.StartAimMode(this.duration + 1f, false);
            this.Anim?.PlayGesture(ProtogenAnimator.Gesture.Throw, this.duration * 1.35f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // At base speed the throw happens at 0.65 × 0.42, about 0.27 s.
            if (!this.fired && base.fixedAge >= this.duration * fireFraction)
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
            if (!this.fired)
            {
                this.Fire();
            }
            base.OnExit();
        }

        private void Fire()
        {
            this.fired = true;
            Util.PlaySound(Assets.ProtoVfx.ThrowSound, base.gameObject);
            if (Assets.ProtoVfx.throwMuzzle)
            {
                EffectManager.SimpleMuzzleFlash(Assets.ProtoVfx.throwMuzzle, base.gameObject, "HandL", false);
            }

            if (!base.isAuthority)
            {
                return;
            }

            Ray aim = base.GetAimRay();
            // Without a HandL child, the sentinel spawns 1 m ahead of the aim origin along the
            // aim.
            Vector3 muzzle = base.ChildPosition("HandL", aim.origin + aim.direction);
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Projectiles.sentinelPrefab,
                position = muzzle,
                rotation = Quaternion.LookRotation(aim.direction),
                owner = base.gameObject,
                damage = base.damageStat * ProtoConfig.specialDamage.Value,
                crit = false,
                force = 0f,
                damageColorIndex = DamageColorIndex.Default
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
