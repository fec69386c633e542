using System.Reflection;
using EntityStates;
using RoR2;
using UnityEngine;

namespace ProtogenMod.States
{
    // The vanilla spawn-in hides the body by raising its character model's
    // invisibility count. If the base state didn't pick up the model, hand it
    // over here and hide the body the same way.
    public class ProtogenSpawnTeleporterState : SpawnTeleporterState
    {
        /// <summary>
        /// This reads the base state's private field by name. If no such field exists, it is null
        /// and the override only runs the base.
        /// </summary>
        private static readonly FieldInfo characterModelField =
            typeof(SpawnTeleporterState).GetField("characterModel", BindingFlags.Instance | BindingFlags.NonPublic);

        public override void OnEnter()
        {
            base.OnEnter();
            Transform modelTransform = base.GetModelTransform();
            CharacterModel characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            // This acts only when the base left the field empty, so the invisibility count is
            // raised once for this spawn.
            if (characterModel && characterModelField != null && characterModelField.GetValue(this) == null)
            {
                characterModelField.SetValue(this, characterModel);
                characterModel.invisibilityCount++;
            }
        }
    }
}
