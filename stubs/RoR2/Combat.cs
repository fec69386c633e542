// Stand-in for the game: damage, targeting, bullets, blasts, lightning orbs, projectiles and (inert) effects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
    }

    [System.Flags]
    public enum DamageType : uint { Generic = 0, Stun1s = 1, SlowOnHit = 2, Shock5s = 4 }

    public enum DamageTypeExtended : ulong { Generic = 0 }

    [System.Flags]
    public enum DamageSource { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }
    }

    public enum DamageColorIndex { Default }

    public struct ProcChainMask
    {
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

    // Finds the bullseye hurtboxes of living bodies on the wanted teams, within a distance and a cone.
    // There is no level geometry, so line of sight always holds.
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public TeamMask teamMaskFilter;
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;

        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            var found = new List<(HurtBox box, float distance, float angle)>();
            foreach (HurtBox box in Object.FindObjectsOfType<HurtBox>())
            {
                HealthComponent health = box.healthComponent;
                if (!box.isBullseye || !health || !health.alive || !teamMaskFilter.HasTeam(TeamComponent.GetObjectTeam(health.gameObject))) continue;
                Vector3 toBox = box.transform.position - searchOrigin;
                float angle = Vector3.Angle(searchDirection, toBox);
                if (toBox.magnitude > maxDistanceFilter || (maxAngleFilter < 180f && angle > maxAngleFilter)) continue;
                found.Add((box, toBox.magnitude, angle));
            }
            // For DistanceAndAngle a target 45 degrees off the direction counts as twice as far.
            IEnumerable<(HurtBox box, float distance, float angle)> sorted =
                sortMode == SortMode.Distance ? found.OrderBy(c => c.distance)
                : sortMode == SortMode.Angle ? found.OrderBy(c => c.angle)
                : sortMode == SortMode.DistanceAndAngle ? found.OrderBy(c => c.distance * (1f + c.angle / 45f))
                : found;
            candidates = sorted.Select(c => c.box).ToList();
            if (filterByDistinctEntity) candidates = candidates.GroupBy(box => box.healthComponent).Select(g => g.First()).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(box => box.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public struct BulletHit
        {
            public Collider collider;
            public Vector3 point;
            public float distance;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        // Damages the health behind the hit hurtbox; the bullet stops there.
        public static readonly HitCallback defaultHitCallback = (BulletAttack bulletAttack, ref BulletHit hitInfo) =>
        {
            HealthComponent health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (health)
            {
                health.TakeDamage(new DamageInfo
                {
                    attacker = bulletAttack.owner,
                    inflictor = bulletAttack.weapon,
                    damage = bulletAttack.damage,
                    crit = bulletAttack.isCrit,
                    position = hitInfo.point,
                    force = bulletAttack.aimVector.normalized * bulletAttack.force,
                    procCoefficient = bulletAttack.procCoefficient,
                    damageType = bulletAttack.damageType
                });
            }
            return false;
        };

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread, maxSpread;
        public float spreadPitchScale = 1f, spreadYawScale = 1f;
        public uint bulletCount = 1;
        public float damage;
        public float procCoefficient = 1f;
        public float force;
        public FalloffModel falloffModel;
        public GameObject tracerEffectPrefab, hitEffectPrefab;
        public string muzzleName;
        public bool isCrit;
        public float radius;
        public bool smartCollision;
        public float maxDistance = 200f;
        public DamageTypeCombo damageType;
        public HitCallback hitCallback = defaultHitCallback;

        // Each pellet leaves in a random direction of the spread cone and stops at the first thing it
        // meets that is not its owner.
        public void Fire()
        {
            // falloffModel is never read in this stub, so every pellet deals full damage at any
            // distance; in the game, DefaultBullet and Buckshot lower damage over distance.
            Quaternion aim = Quaternion.LookRotation(aimVector);
            int mask = LayerIndex.entityPrecise.mask.value | LayerIndex.world.mask.value;
            for (uint i = 0; i < bulletCount; i++)
            {
                float spread = Random.Range(minSpread, maxSpread);
                float turn = Random.Range(0f, 2f * Mathf.PI);
                Vector3 direction = aim * Quaternion.Euler(spread * Mathf.Sin(turn) * spreadPitchScale, spread * Mathf.Cos(turn) * spreadYawScale, 0f) * Vector3.forward;
                foreach (RaycastHit hit in Physics.SphereCastAll(origin, radius, direction, maxDistance, mask))
                {
                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    GameObject entity = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : hit.collider.gameObject;
                    if (entity == owner) continue;
                    var bulletHit = new BulletHit { collider = hit.collider, point = hit.point, distance = hit.distance, hitHurtBox = hurtBox, entityObject = entity };
                    hitCallback(this, ref bulletHit);
                    break;
                }
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public bool crit;
        public float procCoefficient = 1f;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;

        // Each enemy health with a hurtbox in the radius takes baseDamage once; the attacker never does.
        public void Fire()
        {
            var hit = new HashSet<HealthComponent>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask.value))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || health.gameObject == attacker || !FriendlyFireManager.ShouldSplashHitProceed(health, teamIndex) || !hit.Add(health)) continue;
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage,
                    crit = crit,
                    position = hurtBox.transform.position,
                    force = (hurtBox.transform.position - position).normalized * baseForce,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType
                });
            }
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    // No effects are drawn.
    public static class EffectManager
    {
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
    }

    // No sound is played.
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
    }

    // There are no items, so nothing procs.
    public class GlobalEventManager
    {
        public static readonly GlobalEventManager instance = new GlobalEventManager();

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }
}

namespace RoR2.Orbs
{
    // Orbs arrive at once.
    public class OrbManager
    {
        public static readonly OrbManager instance = new OrbManager();

        public void AddOrb(Orb orb) => orb.OnArrival();
    }

    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;

        public abstract void OnArrival();
    }

    public class LightningOrb : Orb
    {
        public enum LightningType { Ukulele }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damageValue;
        public bool isCrit;
        public int bouncesRemaining;
        public List<HealthComponent> bouncedObjects;
        public float procCoefficient = 1f;
        public float range;
        public float damageCoefficientPerBounce = 1f;
        public float speed;
        public LightningType lightningType;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;

        // Damages the target, then jumps to the nearest living enemy in range that it has not hit yet,
        // while bounces remain.
        public override void OnArrival()
        {
            if (bouncedObjects == null) bouncedObjects = new List<HealthComponent>();
            for (HurtBox hurtBox = target; hurtBox;)
            {
                HealthComponent health = hurtBox.healthComponent;
                if (health)
                {
                    health.TakeDamage(new DamageInfo
                    {
                        attacker = attacker,
                        inflictor = inflictor,
                        damage = damageValue,
                        crit = isCrit,
                        position = hurtBox.transform.position,
                        procCoefficient = procCoefficient,
                        damageColorIndex = damageColorIndex,
                        damageType = damageType
                    });
                    bouncedObjects.Add(health);
                }
                if (bouncesRemaining <= 0) break;
                bouncesRemaining--;
                damageValue *= damageCoefficientPerBounce;
                var search = new BullseyeSearch
                {
                    searchOrigin = hurtBox.transform.position,
                    teamMaskFilter = TeamMask.GetEnemyTeams(teamIndex),
                    maxDistanceFilter = range,
                    filterByDistinctEntity = true,
                    sortMode = BullseyeSearch.SortMode.Distance
                };
                search.RefreshCandidates();
                hurtBox = search.GetResults().FirstOrDefault(box => !bouncedObjects.Contains(box.healthComponent));
            }
        }
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        // The projectile fights for its owner's team.
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = fireProjectileInfo.owner;
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.crit = fireProjectileInfo.crit;
                damage.force = fireProjectileInfo.force;
                damage.damageColorIndex = fireProjectileInfo.damageColorIndex;
            }
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public bool cannotBeDeleted;
        public bool allowPrediction = true;
        public float procCoefficient = 1f;

        public TeamFilter teamFilter { get; private set; }

        private void Awake() => teamFilter = GetComponent<TeamFilter>();
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public float positionTransmitInterval;
        public float interpolationFactor;
        public bool allowClientsideCollision;
    }

    /// <summary>
    /// Empty in this stub, so a ghost does nothing on its own; in the game this component makes the
    /// ghost follow its projectile.
    /// </summary>
    public class ProjectileGhostController : MonoBehaviour
    {
    }
}
