/*
 * Launches a server-run seeker projectile that flies itself, zaps enemies with chaining lightning
 * orbs and ends in an area blast. Awake reads the lifetime from config. On the server, Start
 * gathers the owner body, the team and an attack-speed-scaled zap interval. FixedUpdate ages the
 * sentinel and picks or refreshes a target with FindTarget. It steers toward a point above that
 * target, or circles the owner when there is none, and calls Zap when the target is in reach. Once
 * age reaches the lifetime, Detonate fires the blast and destroys the object. Clients only skip
 * the simulation.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ProtogenMod.Components
{
    // Brain of the Arc Sentinel: drifts toward the nearest enemy within seek
    // range, zaps it every interval (a zap hitting its target retargets), then
    // detonates in an area blast when its duration runs out.
    [RequireComponent(typeof(ProjectileController))]
    public class ArcSentinelController : MonoBehaviour
    {
        /// <summary>
        /// Search radius for FindTarget, whether the sentinel is idle or hopping after a zap;
        /// enemies farther than this are never chosen.
        /// </summary>
        public float seekRange = 70f;
        /// <summary>
        /// The distance check compares squares, so the default 9 becomes 81 against the squared
        /// distance to the target's transform.
        /// </summary>
        public float zapRange = 9f;
        public float maxSpeed = 26f;
        public float acceleration = 70f;
        public float hoverHeight = 1.6f;
        /// <summary>
        /// Start divides this by the owner's attack speed to get zapInterval.
        /// </summary>
        public float baseZapInterval = 0.5f;
        /// <summary>
        /// Passed to each lightning orb as its remaining bounces, so one zap can hit up to three
        /// enemies in total.
        /// </summary>
        public int bouncesPerZap = 2;
        public float finalBlastRadius = 12f;

        /// <summary>
        /// Copied from config in Awake; FixedUpdate detonates once age reaches it.
        /// </summary>
        private float lifetime;
        private float age;
        private float retargetTimer;
        /// <summary>
        /// Starts below the regular interval so the first zap can land a quarter second after a
        /// target comes into reach.
        /// </summary>
        private float zapTimer = 0.25f;
        private float zapInterval;
        private float orbitAngle;
        private Vector3 velocity;
        private HurtBox target;
        /// <summary>
        /// The health component of the most recent zap's target; FindTarget skips it when another
        /// enemy is available, which spreads zaps across a group.
        /// </summary>
        private HealthComponent lastZapped;
        private TeamIndex team = TeamIndex.None;
        private ProjectileController projectileController;
        private ProjectileDamage projectileDamage;
        private CharacterBody ownerBody;
        /// <summary>
        /// Set on the first Detonate so the blast fires once even if FixedUpdate runs again before
        /// the deferred Destroy takes effect.
        /// </summary>
        private bool detonated;

        private void Awake()
        {
            this.projectileController = base.GetComponent<ProjectileController>();
            this.projectileDamage = base.GetComponent<ProjectileDamage>();
            this.lifetime = ProtoConfig.specialDuration.Value;
        }

        private void Start()
        {
            // Targeting, damage and movement all run on the server; clients keep their defaults
            // and do nothing here.
            if (!NetworkServer.active)
            {
                return;
            }
            GameObject owner = this.projectileController.owner;
            this.ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // With no team filter on the projectile, the sentinel fights for the player team.
            this.team = this.projectileController.teamFilter ? this.projectileController.teamFilter.teamIndex : TeamIndex.Player;
            // Attack speed below 1 is treated as 1, so slowing never lengthens the interval; e.g.
            // attack speed 2 gives 0.5 / 2 = 0.25 s, and 4 gives 0.125, which the 0.15 floor
            // raises.
            float attackSpeed = this.ownerBody ? Mathf.Max(1f, this.ownerBody.attackSpeed) : 1f;
            this.zapInterval = Mathf.Max(0.15f, this.baseZapInterval / attackSpeed);

            // Starts moving at 30 along the throw direction; the steering in FixedUpdate then
            // blends this toward the desired velocity.
            this.velocity = base.transform.forward * 30f;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            this.age += dt;
            // Expiry is checked before anything else, so the sentinel does not move or zap on the
            // step it detonates.
            if (this.age >= this.lifetime)
            {
                this.Detonate();
                return;
            }

            this.retargetTimer -= dt;
            // Retargets when the target dies or leaves, and also every 2 s while it lives, so a
            // closer enemy can take over.
            if (!IsValid(this.target) || this.retargetTimer <= 0f)
            {
                this.target = this.FindTarget(this.lastZapped);
                this.retargetTimer = 2f;
            }

            Vector3 anchor;
            if (IsValid(this.target))
            {
                anchor = this.target.transform.position + Vector3.up * this.hoverHeight;
            }
            else
            {
                // No target: hold a slow orbit around the owner.
                this.orbitAngle += dt * 90f;
                Vector3 center = this.ownerBody ? this.ownerBody.corePosition : base.transform.position;
                anchor = center + Quaternion.Euler(0f, this.orbitAngle, 0f) * new Vector3(2.2f, 1.4f, 0f);
            }
            // Desired speed is four times the distance to the anchor, capped at maxSpeed: 3 m away
            // gives 12, while 10 m away gives 40, which is clamped to 26.
            Vector3 desired = Vector3.ClampMagnitude((anchor - base.transform.position) * 4f, this.maxSpeed);
            // The velocity changes by at most acceleration per second (70 by default), so turns
            // and stops are smoothed rather than instant.
            this.velocity = Vector3.MoveTowards(this.velocity, desired, this.acceleration * dt);
            base.transform.position += this.velocity * dt;
            // Only re-aims when actually moving, since LookRotation of a near-zero vector has no
            // useful direction.
            if (this.velocity.sqrMagnitude > 0.01f)
            {
                base.transform.rotation = Quaternion.LookRotation(this.velocity);
            }

            this.zapTimer -= dt;
            if (this.zapTimer <= 0f && IsValid(this.target))
            {
                float distSq = (this.target.transform.position - base.transform.position).sqrMagnitude;
                // Because the sentinel hovers hoverHeight above the target, the 9 m zap range
                // easily covers that vertical gap.
                if (distSq <= this.zapRange * this.zapRange)
                {
                    this.Zap(this.target);
                    this.zapTimer = this.zapInterval;
                    // lastZapped is updated before FindTarget so the hop looks for someone other
                    // than the enemy just hit.
                    this.lastZapped = this.target.healthComponent;
                    // Hop to a different nearby target if one exists.
                    this.target = this.FindTarget(this.lastZapped);
                    this.retargetTimer = 2f;
                }
            }
        }

        private static bool IsValid(HurtBox hb)
        {
            return hb && hb.healthComponent && hb.healthComponent.alive;
        }

        /// <summary>
        /// Returns the nearest living enemy within seekRange in any direction, ignoring line of
        /// sight and the owner. It prefers one whose health component differs from exclude, falls
        /// back to the nearest one otherwise, and returns null when none exist.
        /// </summary>
        private HurtBox FindTarget(HealthComponent exclude)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = base.transform.position,
                searchDirection = this.velocity.sqrMagnitude > 0.01f ? this.velocity.normalized : base.transform.forward,
                maxDistanceFilter = this.seekRange,
                maxAngleFilter = 180f,
                teamMaskFilter = TeamMask.GetEnemyTeams(this.team),
                filterByLoS = false,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            if (this.projectileController.owner)
            {
                search.FilterOutGameObject(this.projectileController.owner);
            }

            // GetResults comes back sorted by distance, and this filter keeps that order, so
            // results[0] is the closest living candidate.
            List<HurtBox> results = search.GetResults().Where(h => h && h.healthComponent && h.healthComponent.alive).ToList();
            if (results.Count == 0)
            {
                return null;
            }
            // Prefer not re-zapping the target we just hit.
            HurtBox best = results.FirstOrDefault(h => h.healthComponent != exclude);
            // If every candidate is the excluded enemy, it is chosen again rather than leaving the
            // sentinel idle.
            return best ? best : results[0];
        }

        private void Zap(HurtBox victim)
        {
            // Damage is the per-zap value from ProjectileDamage set when the sentinel was thrown,
            // with 10 as a fallback. Each bounce deals 0.8 of the previous hit, e.g. 20, then 16,
            // then 12.8. Crit is rolled per zap from the owner.
            LightningOrb orb = new LightningOrb
            {
                origin = base.transform.position,
                target = victim,
                attacker = this.projectileController.owner,
                inflictor = base.gameObject,
                teamIndex = this.team,
                damageValue = this.projectileDamage ? this.projectileDamage.damage : 10f,
                isCrit = this.ownerBody ? this.ownerBody.RollCrit() : false,
                bouncesRemaining = this.bouncesPerZap,
                bouncedObjects = new List<HealthComponent>(),
                procCoefficient = 0.6f,
                range = 18f,
                damageCoefficientPerBounce = 0.8f,
                lightningType = LightningOrb.LightningType.Ukulele,
                damageColorIndex = DamageColorIndex.Default,
                damageType = new DamageTypeCombo(DamageType.Shock5s, DamageTypeExtended.Generic, DamageSource.Special)
            };
            OrbManager.instance.AddOrb(orb);

            // Cosmetic impact effect at the sentinel.
            if (Assets.ProtoVfx.lightningImpact)
            {
                EffectManager.SpawnEffect(Assets.ProtoVfx.lightningImpact,
                    new EffectData { origin = base.transform.position, scale = 1.2f }, true);
            }
        }

        private void Detonate()
        {
            // The blast uses the owner's damage stat times the config coefficient, not the per-zap
            // projectile damage; e.g. a damage of 12 with a coefficient of 8 gives 96 base damage.
            // With no owner it falls back to the projectile damage, then 10.
            if (this.detonated)
            {
                return;
            }
            this.detonated = true;

            float coefficient = ProtoConfig.specialFinalBlastDamage.Value;
            float damageStat = this.ownerBody ? this.ownerBody.damage : (this.projectileDamage ? this.projectileDamage.damage : 10f);
            new BlastAttack
            {
                attacker = this.projectileController.owner,
                inflictor = base.gameObject,
                teamIndex = this.team,
                position = base.transform.position,
                radius = this.finalBlastRadius,
                baseDamage = damageStat * coefficient,
                baseForce = 1200f,
                crit = this.ownerBody && this.ownerBody.RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Default,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special)
            }.Fire();

            // Cosmetic effect at the blast.
            if (Assets.ProtoVfx.sentinelBlast)
            {
                EffectManager.SpawnEffect(Assets.ProtoVfx.sentinelBlast,
                    new EffectData { origin = base.transform.position, scale = this.finalBlastRadius }, true);
            }

            Object.Destroy(base.gameObject);
        }
    }
}
