// Stand-in for the game: a character body and what hangs on it (health, team, aim input, motor, hurtboxes, layers).
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseArmor, levelArmor;
        public float baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed, baseCrit, levelCrit, baseMoveSpeed;
        public int baseJumpCount;
        public float sprintingSpeedMultiplier;
        public bool autoCalculateLevelStats;
        public Transform aimOriginTransform;
        public bool isSprinting;
        public float level = 1f;
        [SerializeField] private GameObject _defaultCrosshairPrefab;

        public InputBankTest inputBank { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public float spreadBloomAngle { get; private set; }

        /// <summary>
        /// In this stub the stats come only from base and per-level values; the game's body also
        /// recomputes them from items and buffs.
        /// </summary>
        public float maxHealth => baseMaxHealth + levelMaxHealth * (level - 1f);
        public float damage => baseDamage + levelDamage * (level - 1f);
        public float attackSpeed => baseAttackSpeed + levelAttackSpeed * (level - 1f);
        public float crit => baseCrit + levelCrit * (level - 1f);
        public Vector3 corePosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        // The bottom of the body's capsule.
        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? transform.TransformPoint(capsule.center - Vector3.up * (capsule.height * 0.5f)) : transform.position;
            }
        }

        private void Awake()
        {
            inputBank = GetComponent<InputBankTest>();
            characterMotor = GetComponent<CharacterMotor>();
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
        }

        private void FixedUpdate()
        {
            // Bloom wears off at 2 degrees a second.
            spreadBloomAngle = Mathf.Max(0f, spreadBloomAngle - 2f * Time.fixedDeltaTime);
        }

        public void AddSpreadBloom(float value) => spreadBloomAngle += value;

        public bool RollCrit() => Random.value * 100f < crit;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public CharacterBody body { get; private set; }
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => health > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive) return;
            // Armor is never applied in this stub, so baseArmor and levelArmor have no effect on
            // damage; the game reduces incoming damage by armor.
            health -= damageInfo.crit ? damageInfo.damage * 2f : damageInfo.damage;
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (!alive && death) death.OnDeath();
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;

        public void OnDeath()
        {
            if (deathStateMachine) deathStateMachine.SetNextState(deathState.CreateState());
        }
    }

    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public struct TeamMask
    {
        private int mask;

        public bool HasTeam(TeamIndex teamIndex) => teamIndex > TeamIndex.None && (mask & (1 << (int)teamIndex)) != 0;

        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            int all = (1 << (int)TeamIndex.Count) - 1;
            return new TeamMask { mask = teamIndex > TeamIndex.None ? all & ~(1 << (int)teamIndex) : all };
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public static class FriendlyFireManager
    {
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) =>
            TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeamIndex;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// In this stub isGrounded starts true and nothing changes it; the game's motor tracks
        /// whether the body is touching the ground.
        /// </summary>
        public bool isGrounded = true;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Animator modelAnimator;
        public Transform targetTransform;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public Transform cameraPivotTransform;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }

        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;

        public Collider collider => GetComponent<Collider>();
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    // The game's physics layers; their names go into the engine's layer table.
    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = Define(8, "World");
        public static readonly LayerIndex entityPrecise = Define(9, "EntityPrecise");
        public static readonly LayerIndex projectile = Define(10, "Projectile");

        private static LayerIndex Define(int layer, string name)
        {
            LayerMask.layerNames[layer] = name;
            return new LayerIndex { intVal = layer };
        }
    }
}
