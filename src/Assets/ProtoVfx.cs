/*
 * Loads the skills' shared effect prefabs and materials into static fields, and builds a glowing
 * sphere that serves as the sentinel projectile's ghost. Init reads each prefab by address through
 * ProtoAssets.LoadPrefab. It then makes two additive particle materials tinted through _TintColor
 * and one emissive Standard material. Last it builds the ghost, which uses that emissive material,
 * so the materials must exist before the ghost is made. The sound entries are event names passed
 * as strings, not loaded assets.
 */
using ProtogenMod.Survivor;
using RoR2.Projectile;
using UnityEngine;

namespace ProtogenMod.Assets
{
    // Sounds and effects of the skills: the game's sound events and effect prefabs, read by address
    // (any of them may be missing, and the callers then skip it), and the materials and sentinel ghost
    // made in code.
    public static class ProtoVfx
    {
        public const string ShotgunSound = "Play_bandit2_m1_shotgun";
        public const string ZapSound = "Play_mage_m1_cast_lightning";
        public const string ThrowSound = "Play_engi_M2_throw";
        public const string DeploySound = "Play_mage_shift_wall_build";
        public const string BarrierEndSound = "Play_mage_shift_wall_explode";
        /// <summary>
        /// Unlike the sound names above, this one is a static field rather than a constant, so it
        /// can be reassigned at run time.
        /// </summary>
        public static string footstepSound = "Play_player_footstep";

        public static GameObject shotgunMuzzle;
        public static GameObject shotgunTracer;
        public static GameObject shotgunHit;
        public static GameObject zapMuzzle;
        public static GameObject throwMuzzle;
        public static GameObject lightningImpact;
        public static GameObject sentinelBlast;
        public static GameObject projectileDeleteEffect;
        public static GameObject footstepDust;
        public static GameObject crosshair;

        public static Material lightningLineMaterial;
        public static Material barrierMaterial;
        public static Material emissiveCyanMaterial;

        public static GameObject sentinelGhost;

        public static void Init()
        {
            shotgunMuzzle = ProtoAssets.LoadPrefab("RoR2/Base/Bandit2/MuzzleflashBandit2.prefab");
            shotgunTracer = ProtoAssets.LoadPrefab("RoR2/Base/Commando/TracerCommandoShotgun.prefab");
            shotgunHit = ProtoAssets.LoadPrefab("RoR2/Base/Commando/HitsparkCommandoShotgun.prefab");
            zapMuzzle = ProtoAssets.LoadPrefab("RoR2/Base/Mage/MuzzleflashMageLightning.prefab");
            throwMuzzle = ProtoAssets.LoadPrefab("RoR2/Base/Mage/MuzzleflashMageLightningLarge.prefab");
            lightningImpact = ProtoAssets.LoadPrefab("RoR2/Base/Common/VFX/OmniImpactVFXLightning.prefab");
            sentinelBlast = ProtoAssets.LoadPrefab("RoR2/Base/Mage/MageLightningBombExplosion.prefab");
            projectileDeleteEffect = ProtoAssets.LoadPrefab("RoR2/Base/Common/VFX/OmniImpactVFX.prefab");
            footstepDust = ProtoAssets.LoadPrefab("RoR2/Base/Common/VFX/GenericFootstepDust.prefab");
            crosshair = ProtoAssets.LoadPrefab("RoR2/Base/Bandit2/Bandit2Crosshair.prefab");

            lightningLineMaterial = TintedMaterial("matProtogenLightningLine", new Color(0.55f, 0.9f, 1f, 1f));
            // BarrierController tints each field through _TintColor.
            barrierMaterial = TintedMaterial("matProtogenBarrier", new Color(0.2f, 0.75f, 1f, 0.6f));
            // Base colour and emission share the same cyan, so the orb reads as one colour that
            // glows brighter than its surface.
            emissiveCyanMaterial = new Material(Shader.Find("Standard")) { name = "matProtogenEmissiveCyan", color = new Color(0.3f, 0.85f, 1f) };
            // The Standard shader ignores _EmissionColor unless the _EMISSION keyword is enabled.
            emissiveCyanMaterial.EnableKeyword("_EMISSION");
            // Multiplying by 3 lifts the emission above 1 in HDR: (0.3, 0.85, 1) becomes (0.9,
            // 2.55, 3), which gives the strong glow.
            emissiveCyanMaterial.SetColor("_EmissionColor", new Color(0.3f, 0.85f, 1f) * 3f);

            // The ghost is the sentinel's look on clients: a small glowing orb, kept inactive like the
            // other templates.
            sentinelGhost = new GameObject("ProtogenSentinelGhost");
            // Passing false for worldPositionStays keeps the ghost at zero local position under
            // the holder, instead of keeping its world position.
            sentinelGhost.transform.SetParent(PrefabHolder.Root, false);
            sentinelGhost.AddComponent<ProjectileGhostController>();
            GameObject orb = new GameObject("Orb");
            orb.transform.SetParent(sentinelGhost.transform, false);
            // Unity's built-in sphere is 1 unit across, so a scale of 0.45 gives an orb 0.45 units
            // in diameter.
            orb.transform.localScale = Vector3.one * 0.45f;
            // Assigning sharedMesh uses the built-in sphere mesh directly, without making a copy
            // of it.
            orb.AddComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
            orb.AddComponent<MeshRenderer>().sharedMaterial = emissiveCyanMaterial;
        }

        private static Material TintedMaterial(string name, Color tint)
        {
            // With additive blending the colour is added to what lies behind it, so black pixels
            // add nothing and bright ones glow.
            Material material = new Material(Shader.Find("Legacy Shaders/Particles/Additive")) { name = name };
            material.SetColor("_TintColor", tint);
            return material;
        }
    }
}
