/*
 * Runs the utility skill: after 0.12 s, the authority peer places the barrier projectile on the
 * ground a fixed distance ahead, facing the flattened aim. The state always lasts 0.35 s,
 * regardless of attack speed. BarrierController then takes over the spawned wall.
 */
using ProtogenMod.Survivor;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ProtogenMod.States
{
    // Utility: place a flat field out in front of the Protogen and let it rise.
    public class DeployBarrier : ProtogenSkillState
    {
        public static float baseDuration = 0.35f;
        public static float distance = 6f;

        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            this.Anim?.PlayGesture(ProtogenAnimator.Gesture.Sweep, 0.65f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The flag flips on every peer so the placement is attempted once. Only the authority
            // fires, and ProjectileManager takes care of the projectile from there.
            if (!this.fired && base.fixedAge >= 0.12f)
            {
                this.fired = true;
                if (base.isAuthority)
                {
                    this.Place();
                }
            }
            if (base.fixedAge >= baseDuration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void Place()
        {
            Ray aim = base.GetAimRay();
            Vector3 forward = aim.direction;
            forward.y = 0f;
            // Looking nearly straight up or down leaves little horizontal aim (under 0.1 in
            // length), so the character's facing is used instead.
            if (forward.sqrMagnitude < 0.01f)
            {
                forward = this.characterDirection ? this.characterDirection.forward : base.transform.forward;
            }
            forward.Normalize();

            Vector3 position = base.characterBody.footPosition + forward * distance;
            Vector3 start = position + Vector3.up * 3f;
            // The ray starts 3 m above the spot and reaches 10 m, so ground from 3 m above to 7 m
            // below the foot height is found. Without a hit the wall stays at foot height.
            if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                position = hit.point;
            }

            // Facing the flattened aim makes the wall's thin local depth run along the aim, so the
            // wall stretches across the path ahead.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Projectiles.barrierPrefab,
                position = position,
                rotation = Quaternion.LookRotation(forward),
                owner = base.gameObject,
                damage = base.damageStat * ProtoConfig.utilityDamage.Value,
                crit = base.RollCrit(),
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
