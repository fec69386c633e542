/*
 * Fires one shotgun blast when the state is entered, then holds the skill until a duration scaled
 * by attack speed has passed; after that the authority returns the machine to its main state. Aim
 * mode, the fire animation, the sound and the muzzle flash run on every instance. Only the
 * authority applies recoil, builds and fires the pellet BulletAttack, and adds spread bloom, which
 * widens maxSpread on the next shot. With debug logging on, a hit callback counts pellet hits and
 * keeps up to four collider descriptions. It passes each hit to the default handler and writes one
 * log line per shot.
 */
using EntityStates;
using ProtogenMod.Assets;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ProtogenMod.States
{
    public class FireScattergun : ProtogenSkillState
    {
        public static float procCoefficient = 0.75f;
        public static float force = 180f;
        public static float range = 70f;
        public static float spread = 5.5f;

        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: a configured duration of 0.5 at attackSpeedStat 2 gives 0.25 s, so more
            // attack speed shortens the state and raises the fire rate.
            duration = ProtoConfig.primaryDuration.Value / attackSpeedStat;

            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);
            Anim?.PlayFire();
            Util.PlaySound(ProtoVfx.ShotgunSound, gameObject);
            if (ProtoVfx.shotgunMuzzle) EffectManager.SimpleMuzzleFlash(ProtoVfx.shotgunMuzzle, gameObject, "Muzzle", false);

            if (isAuthority)
            {
                AddRecoil(-2.2f, -3.0f, -0.6f, 0.6f);
                // Max runs before the uint cast, so a pellet setting of 0 or below still fires one
                // pellet and never casts a negative number. The damage value applies to each
                // pellet. The "Muzzle" name is resolved through the model's ChildLocator.
                BulletAttack ba = new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = spread + characterBody.spreadBloomAngle,
                    spreadPitchScale = 0.7f,
                    spreadYawScale = 1f,
                    bulletCount = (uint)Mathf.Max(1, ProtoConfig.primaryPellets.Value),
                    damage = ProtoConfig.primaryDamage.Value * damageStat,
                    procCoefficient = procCoefficient,
                    force = force,
                    falloffModel = BulletAttack.FalloffModel.Buckshot,
                    tracerEffectPrefab = ProtoVfx.shotgunTracer,
                    hitEffectPrefab = ProtoVfx.shotgunHit,
                    muzzleName = "Muzzle",
                    isCrit = RollCrit(),
                    radius = 0.3f,
                    smartCollision = true,
                    maxDistance = range,
                    damageType = Damage(DamageType.Generic, DamageSource.Primary)
                };

                if (ProtoConfig.debugLogging.Value)
                {
                    int hits = 0;
                    var names = new System.Collections.Generic.List<string>();
                    ba.hitCallback = delegate (BulletAttack b, ref BulletAttack.BulletHit hit)
                    {
                        hits++;
                        if (names.Count < 4) names.Add(hit.collider ? $"{hit.collider.name}[{LayerMask.LayerToName(hit.collider.gameObject.layer)}] d={hit.distance:0.0}" : "null");
                        return BulletAttack.defaultHitCallback(b, ref hit);
                    };
                    ba.Fire();
                    Log.Info($"Scattergun: origin {aimRay.origin} dir {aimRay.direction} dmg {ba.damage} hits {hits}: {string.Join(", ", names)}");
                }
                else
                {
                    ba.Fire();
                }
                characterBody.AddSpreadBloom(1.2f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
