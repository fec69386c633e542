/*
 * Runs a stationary wall projectile. Periodically, and only on the server, it damages enemies
 * inside a fixed box and can delete enemy projectiles there. Every peer ages the wall and animates
 * its rise, fade, flicker and random arcs. FixedUpdate advances the age, reads the team on the
 * server, calls ServerTick every tickInterval once past 0.2 s, and destroys the wall at its
 * configured lifetime. ServerTick uses the Center and HalfExtents box for both its hurtbox and
 * projectile queries. Update drives the visuals from a local estimate of the same age.
 */
using System.Collections.Generic;
using ProtogenMod.Survivor;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ProtogenMod.Components
{
    // Brain of the Electromagnetic Barrier segment. Arrives rising out of the
    // ground, then periodically sweeps a damage + projectile-delete volume along
    // its plane until its duration runs out. Damage and projectile deletion run
    // on the server; the rise animation and arcs run locally.
    [RequireComponent(typeof(ProjectileController))]
    public class BarrierController : MonoBehaviour
    {
        public Transform visualRoot;
        public MeshRenderer fieldRenderer;
        public LineRenderer[] arcs;
        public Light fieldLight;
        public float thickness = 1.6f;
        /// <summary>
        /// A sweep every 0.1 s with a 0.5 s per-target cooldown means an enemy staying inside is
        /// hurt about once every fifth sweep, while newcomers are hit within 0.1 s.
        /// </summary>
        public float tickInterval = 0.1f;
        public float perTargetInterval = 0.5f;
        public float procCoefficient = 1f;

        private float lifetime;
        private float age;
        private float tickTimer;
        private float arcTimer;
        private bool ending;
        /// <summary>
        /// Shared by every barrier and reused by both queries in ServerTick; each query fills at
        /// most 128 colliders and ignores any beyond that.
        /// </summary>
        private static readonly Collider[] overlapBuffer = new Collider[128];
        private TeamIndex team = TeamIndex.None;
        private ProjectileController projectileController;
        private ProjectileDamage projectileDamage;
        /// <summary>
        /// Maps each health component to the fixedTime of its last hit for the per-target cooldown;
        /// entries stay for the wall's lifetime.
        /// </summary>
        private readonly Dictionary<HealthComponent, float> lastHit = new Dictionary<HealthComponent, float>();
        private MaterialPropertyBlock block;

        private void Awake()
        {
            this.projectileController = base.GetComponent<ProjectileController>();
            this.projectileDamage = base.GetComponent<ProjectileDamage>();
            this.lifetime = ProtoConfig.utilityDuration.Value;
            this.block = new MaterialPropertyBlock();
        }

        private void Start()
        {
            if (this.visualRoot)
            {
                // Starts flattened so the wall doesn't show at full height for a frame before
                // Update begins the rise.
                this.visualRoot.localScale = new Vector3(1f, 0.01f, 1f);
            }
            Util.PlaySound(Assets.ProtoVfx.DeploySound, base.gameObject);
        }

        private void FixedUpdate()
        {
            // Age advances on every peer before the server check, because Update's visuals read it
            // on clients too.
            this.age += Time.fixedDeltaTime;
            if (!NetworkServer.active)
            {
                return;
            }
            // The team is read on the first server step that has a team filter; until then, all
            // teams other than None count as targets for the friendly fire check.
            if (this.team == TeamIndex.None && this.projectileController.teamFilter)
            {
                this.team = this.projectileController.teamFilter.teamIndex;
            }

            this.tickTimer -= Time.fixedDeltaTime;
            // tickTimer starts at zero, so the first sweep comes on the first step after 0.2 s,
            // once the wall has mostly risen.
            if (this.tickTimer <= 0f && this.age > 0.2f)
            {
                this.tickTimer = this.tickInterval;
                this.ServerTick();
            }

            if (this.age >= this.lifetime)
            {
                Object.Destroy(base.gameObject);
            }
        }

        private Vector3 Center
        {
            // Raised by half the wall height, the box spans from the ground to the top.
            get { return base.transform.position + base.transform.up * (Projectiles.BarrierHeight * 0.5f); }
        }

        // The volume is fixed (it doesn't track the rise animation).
        private Vector3 HalfExtents
        {
            // The box is as wide and tall as the wall and thickness deep, 1.6 by default.
            get { return new Vector3(Projectiles.BarrierWidth * 0.5f, Projectiles.BarrierHeight * 0.5f, this.thickness * 0.5f); }
        }

        // Sweep the field volume each tick: hurt enemies, and (if enabled)
        // delete hostile projectiles passing through.
        private void ServerTick()
        {
            GameObject owner = this.projectileController.owner;

            int count = Physics.OverlapBoxNonAlloc(this.Center, this.HalfExtents, overlapBuffer, base.transform.rotation,
                LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            float now = Time.fixedTime;
            // A body with several hurtboxes in the box is considered once per sweep; the first one
            // found gives the hit position.
            HashSet<HealthComponent> damagedThisTick = new HashSet<HealthComponent>();
            for (int i = 0; i < count; i++)
            {
                HurtBox hurtbox = overlapBuffer[i].GetComponent<HurtBox>();
                if (!hurtbox || !hurtbox.healthComponent)
                {
                    continue;
                }
                HealthComponent hc = hurtbox.healthComponent;
                // The body is marked as seen before the friendly-fire check, so its other
                // hurtboxes are skipped too even when it is not a valid target.
                if (!hc.alive || !damagedThisTick.Add(hc) || !FriendlyFireManager.ShouldSplashHitProceed(hc, this.team))
                {
                    continue;
                }
                if (owner && hc.gameObject == owner)
                {
                    continue;
                }
                float lastTime;
                // Example: hit at 3.0 s, the sweeps at 3.1 to 3.4 s skip it, and the 3.5 s sweep
                // hits it again.
                if (this.lastHit.TryGetValue(hc, out lastTime) && now - lastTime < this.perTargetInterval)
                {
                    continue;
                }
                // The hit is recorded before damage is applied, so an enemy that dies from this
                // hit still has its entry.
                this.lastHit[hc] = now;

                DamageInfo info = new DamageInfo
                {
                    attacker = owner,
                    inflictor = base.gameObject,
                    damage = this.projectileDamage ? this.projectileDamage.damage : 10f,
                    crit = this.projectileDamage && this.projectileDamage.crit,
                    position = hurtbox.transform.position,
                    force = Vector3.zero,
                    procCoefficient = this.procCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = new DamageTypeCombo(DamageType.SlowOnHit, DamageTypeExtended.Generic, DamageSource.Utility),
                    procChainMask = default(ProcChainMask)
                };
                hc.TakeDamage(info);
                // Damage goes straight into the health component, so the on-hit and on-all-hit
                // events are raised here by hand for item effects to react.
                GlobalEventManager.instance.OnHitEnemy(info, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(info, hc.gameObject);

                // Cosmetic impact effect at the shocked enemy.
                if (Assets.ProtoVfx.lightningImpact)
                {
                    EffectManager.SpawnEffect(Assets.ProtoVfx.lightningImpact,
                        new EffectData { origin = info.position, scale = 1.5f }, true);
                }
            }

            // Projectile interaction: delete hostile orbs/bombs crossing the field.
            if (ProtoConfig.utilityBlocksProjectiles.Value)
            {
                // The buffer's hurtbox results are overwritten here; the hurtbox loop has already
                // finished with them.
                count = Physics.OverlapBoxNonAlloc(this.Center, this.HalfExtents, overlapBuffer, base.transform.rotation,
                    LayerIndex.projectile.mask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < count; i++)
                {
                    ProjectileController pc = overlapBuffer[i].GetComponentInParent<ProjectileController>();
                    // Skips the wall's own projectile and any projectile flagged as not deletable.
                    if (!pc || pc == this.projectileController || pc.cannotBeDeleted)
                    {
                        continue;
                    }
                    // A projectile with no team filter counts as hostile and is removed.
                    bool hostile = !pc.teamFilter || pc.teamFilter.teamIndex != this.team;
                    if (!hostile)
                    {
                        continue;
                    }
                    if (Assets.ProtoVfx.projectileDeleteEffect)
                    {
                        EffectManager.SpawnEffect(Assets.ProtoVfx.projectileDeleteEffect,
                            new EffectData { origin = pc.transform.position, scale = 1f }, true);
                    }
                    Object.Destroy(pc.gameObject);
                }
            }
        }

        private void Update()
        {
            // Adds the frame time to the last fixed-step age to give a smoother estimate between
            // physics steps.
            float age = this.age + Time.deltaTime;
            float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.25f));
            // The fade covers the last 0.35 s; e.g. with a 5 s lifetime it starts at 4.65 s, is
            // halfway at about 4.83 s and reaches zero at 5 s.
            float fall = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - (this.lifetime - 0.35f)) / 0.35f));

            // Ending is only set, never cleared, so the end sound plays once.
            if (!this.ending && age > this.lifetime - 0.35f)
            {
                this.ending = true;
                Util.PlaySound(Assets.ProtoVfx.BarrierEndSound, base.gameObject);
            }

            // The scale is the product of the rise and fall curves, floored at 0.01 so the wall
            // never collapses to zero height.
            float scale = Mathf.Max(0.01f, rise * fall);
            if (this.visualRoot)
            {
                this.visualRoot.localScale = new Vector3(1f, scale, 1f);
            }

            // The sine sways the brightness between 0.7 and 1.0, and on about 3% of frames a 0.4
            // spike is added, giving up to 1.4.
            float flicker = 0.85f + 0.15f * Mathf.Sin(age * 9f) + (Random.value < 0.03f ? 0.4f : 0f);
            if (this.fieldRenderer)
            {
                this.fieldRenderer.GetPropertyBlock(this.block);
                this.block.SetColor("_TintColor", new Color(0.2f, 0.75f, 1f, 1f) * flicker);
                this.fieldRenderer.SetPropertyBlock(this.block);
            }
            if (this.fieldLight)
            {
                this.fieldLight.intensity = 3f * scale * flicker;
            }

            this.arcTimer -= Time.deltaTime;
            // Every arc is redrawn about every 0.06 s, regardless of frame rate.
            if (this.arcTimer <= 0f && this.arcs != null)
            {
                this.arcTimer = 0.06f;
                foreach (LineRenderer lr in this.arcs)
                {
                    RandomizeArc(lr);
                }
            }
        }

        // Random jagged polyline across the field plane.
        private static void RandomizeArc(LineRenderer lr)
        {
            if (!lr)
            {
                return;
            }
            // These bounds match the wall's half width and height, in local space.
            float halfWidth = Projectiles.BarrierWidth * 0.5f;
            float height = Projectiles.BarrierHeight;
            // Endpoints keep 0.2 away from the bottom and top edges. The end point stays within 3
            // horizontally of the start and inside the wall's width, which keeps each arc short.
            Vector3 start = new Vector3(Random.Range(-halfWidth, halfWidth), Random.Range(0.2f, height - 0.2f), 0f);
            Vector3 end = new Vector3(Mathf.Clamp(start.x + Random.Range(-3f, 3f), -halfWidth, halfWidth), Random.Range(0.2f, height - 0.2f), 0f);
            int count = lr.positionCount;
            for (int i = 0; i < count; i++)
            {
                // t runs from 0 at the first point to 1 at the last, so the ends sit exactly on
                // start and end and only the interior points are jittered.
                float t = i / (float)(count - 1);
                Vector3 pos = Vector3.Lerp(start, end, t);
                if (i > 0 && i < count - 1)
                {
                    pos += new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), Random.Range(-0.05f, 0.05f));
                }
                lr.SetPosition(i, pos);
            }
            // About a quarter of the arcs are hidden on each redraw, which makes the arcs flicker
            // in and out.
            lr.enabled = Random.value > 0.25f;
        }
    }
}
