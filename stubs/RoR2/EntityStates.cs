// Stand-in for the game: the entity states that bodies and skills run.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        /// <summary>
        /// Holds the Type itself, whereas the game's struct keeps the type's name as a string and
        /// looks the type up from it.
        /// </summary>
        [SerializeField] private System.Type _stateType;

        public SerializableEntityStateType(System.Type stateType) => _stateType = stateType;

        public System.Type stateType => _stateType;

        internal EntityState CreateState() => (EntityState)System.Activator.CreateInstance(_stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        public float fixedAge { get; protected set; }
        public float age { get; protected set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        /// <summary>
        /// Always true in this stub, while in the game only the instance with network authority
        /// over the object gets true.
        /// </summary>
        protected bool isAuthority => true;

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual void Update() => age += Time.deltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Transform FindModelChild(string childName)
        {
            Transform model = GetModelTransform();
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);

        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        // There is no camera or player input to turn.
        protected void StartAimMode(float duration = 2f, bool snap = false) { }

        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false) { }

        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    // Reads the body's stats as the state starts.
    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
        }

        protected bool RollCrit() => Random.value * 100f < critStat;
    }

    public class BaseSkillState : BaseState
    {
    }

    public class GenericCharacterMain : BaseState
    {
    }

    public class Idle : EntityState
    {
    }

    public class GenericCharacterDeath : BaseState
    {
        protected Transform cachedModelTransform { get; private set; }

        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = GetModelTransform();
            PlayDeathAnimation();
        }

        // The model has no animator to play a death clip on.
        protected virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) { }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // The body arrives over one second, then goes to its main state.
    public class SpawnTeleporterState : BaseState
    {
        private const float duration = 1f;
        /// <summary>
        /// This field is never assigned in this stub, so OnExit leaves the invisibility count
        /// alone, unlike the game's state, which hides the model while the body arrives.
        /// </summary>
        private CharacterModel characterModel = null;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (characterModel) characterModel.invisibilityCount--;
            base.OnExit();
        }
    }
}
