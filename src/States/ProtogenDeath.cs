using EntityStates;
using ProtogenMod.Survivor;
using UnityEngine;

namespace ProtogenMod.States
{
    // The Protogen runs its own animator, so it plays its own death animation.
    public class ProtogenDeath : GenericCharacterDeath
    {
        /// <summary>
        /// The base is not called, so a model without ProtogenAnimator plays no death animation.
        /// </summary>
        protected override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            // Prefers the cached transform and falls back to a lookup.
            Transform modelTransform = base.cachedModelTransform ? base.cachedModelTransform : base.GetModelTransform();
            ProtogenAnimator animator = modelTransform ? modelTransform.GetComponent<ProtogenAnimator>() : null;
            if (animator)
            {
                animator.PlayDeath();
            }
        }
    }
}
