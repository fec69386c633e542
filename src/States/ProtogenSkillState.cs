/*
 * Base class for this survivor's skill states. It adds a lazily cached ProtogenAnimator, a child
 * position with a fallback, and a DamageTypeCombo builder.
 */
using EntityStates;
using ProtogenMod.Assets;
using ProtogenMod.Survivor;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ProtogenMod.States
{
    public abstract class ProtogenSkillState : BaseSkillState
    {
        ProtogenAnimator anim;

        protected ProtogenAnimator Anim
        {
            get
            {
                // While nothing is cached, each get repeats the lookup, so a model found later is
                // still picked up.
                if (!anim && GetModelTransform()) anim = GetModelTransform().GetComponent<ProtogenAnimator>();
                return anim;
            }
        }

        protected Vector3 ChildPosition(string childName, Vector3 fallback)
        {
            Transform t = FindModelChild(childName);
            return t ? t.position : fallback;
        }

        protected static DamageTypeCombo Damage(DamageType type, DamageSource source)
        {
            return new DamageTypeCombo(type, DamageTypeExtended.Generic, source);
        }
    }
}
