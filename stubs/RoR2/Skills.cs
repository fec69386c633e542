// Stand-in for the game: skill slots, skill defs and families, and the entity state machines that run the skills.
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        [SerializeField] private SkillFamily _skillFamily;
        private float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef => _skillFamily && _skillFamily.variants != null && _skillFamily.variants.Length > 0 ? _skillFamily.variants[0].skillDef : null;
        public int stock { get; private set; }

        private void Awake()
        {
            if (skillDef) stock = skillDef.baseMaxStock;
        }

        private void FixedUpdate()
        {
            SkillDef def = skillDef;
            if (!def || stock >= def.baseMaxStock) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= def.baseRechargeInterval)
            {
                rechargeStopwatch = 0f;
                stock = Mathf.Min(def.baseMaxStock, stock + def.rechargeStock);
            }
        }

        // Puts the skill's state on its machine when there is stock and the machine's state lets it in.
        public bool ExecuteIfReady()
        {
            SkillDef def = skillDef;
            if (!def || stock < def.requiredStock) return false;
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
            {
                if (machine.customName != def.activationStateMachineName) continue;
                EntityState current = machine.nextState ?? machine.state;
                if (current != null && current.GetMinimumInterruptPriority() > def.interruptPriority) return false;
                stock -= def.stockToConsume;
                machine.SetNextState(def.activationState.CreateState());
                return true;
            }
            return false;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        internal EntityState nextState;

        private void Start()
        {
            if (state == null && initialStateType.stateType != null) SetState(initialStateType.CreateState());
        }

        // A pending state is entered at the start of the fixed step.
        private void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState pending = nextState;
                nextState = null;
                SetState(pending);
            }
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        public void SetNextStateToMain() => SetNextState(mainStateType.CreateState());

        public void SetState(EntityState newState)
        {
            state?.OnExit();
            newState.outer = this;
            state = newState;
            newState.OnEnter();
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool cancelSprintingOnActivation;
        public bool forceSprintDuringState;
        public bool canceledFromSprinting;
        public bool isCombatSkill;
        public bool mustKeyPress;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }
}
