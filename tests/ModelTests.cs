/*
 * Runs the plug-in's body and lobby display through the engine loop and checks what shows on the
 * model. That covers hiding during the spawn state, the death pose, the gun following the aim, leg
 * swing and footstep dust, and the display's fixed aim. It also covers skin materials and item
 * display rules carried over from Commando's with offsets scaled by head height. Each test loads
 * the plug-in afresh first.
 */
using System.Linq;
using ProtogenMod.Assets;
using ProtogenMod.States;
using ProtogenMod.Survivor;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace ProtogenMod.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A body has several state machines; the one named Body holds the spawn and death states.
        /// </summary>
        static EntityStateMachine BodyMachine(CharacterBody body) => body.GetComponents<EntityStateMachine>().First(m => m.customName == "Body");

        [Fact]
        public void Spawn_HidesTheModelUntilTheSpawnStateEnds()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            CharacterModel model = Host.Model(body).GetComponent<CharacterModel>();

            Host.Run(0.1f);
            Assert.IsType<ProtogenSpawnTeleporterState>(BodyMachine(body).state);
            // Still in the spawn state after 0.1 s, the model counts one invisibility and its
            // first renderer is off.
            Assert.Equal(1, model.invisibilityCount);
            Assert.False(model.baseRendererInfos[0].renderer.enabled);

            // Another 5 s lets the spawn state end and the model show again.
            Host.Run(5f);
            Assert.Equal(0, model.invisibilityCount);
            Assert.True(model.baseRendererInfos[0].renderer.enabled);
        }

        [Fact]
        public void Death_PutsProtogenDeathOnTheBodyMachine_AndTheModelCollapses()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            Host.Run(0.1f);

            // Far more damage than full health, dealt at the core, so the body dies.
            body.GetComponent<HealthComponent>().TakeDamage(new DamageInfo { damage = 100000f, position = body.corePosition });
            Host.Run(1f);

            Assert.IsType<ProtogenDeath>(BodyMachine(body).state);
            Transform root = Host.Bone(Host.Model(body), "Root");
            // After a second of dying, the root bone must sit within 1 degree of its collapsed
            // pose, tilted 78 degrees about x and 6 about z.
            Assert.True(Quaternion.Angle(root.localRotation, Quaternion.Euler(78f, 0f, 6f)) < 1f);
        }

        [Fact]
        public void Animation_PointsTheGunAlongTheAim_AndSwingsTheLegsWhenWalking()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            GameObject model = Host.Model(body);
            ProtogenAnimator animator = model.GetComponent<ProtogenAnimator>();
            Vector3 aim = new Vector3(0.3f, 0.2f, 1f).normalized;
            body.inputBank.aimDirection = aim;

            Host.Run(1f);
            // A dot product over 0.99 means the gun points within about 8 degrees of the aim.
            Assert.True(Vector3.Dot(animator.gun.forward, aim) > 0.99f);
            // The gun must stay within 0.2 units of the right hand.
            Assert.True(Vector3.Distance(Host.Bone(model, "hand.R").position, animator.gun.position) < 0.2f);

            // Sprinting leaves dust at the foot that is set down, the one ahead.
            animator.footstepDust = new GameObject("Dust");
            body.isSprinting = true;
            float swing = 0f;
            int steps = 0;
            for (int i = 0; i < 50; i++)
            {
                // Moving 0.12 units every 0.02 s is 6 units a second, and the 50 passes give one
                // second of sprinting.
                body.transform.position += Vector3.forward * 0.12f;
                Host.Run(0.02f);
                // Keeps the largest angle seen between the two thighs; over 20 degrees shows the
                // legs swing.
                swing = Mathf.Max(swing, Quaternion.Angle(Host.Bone(model, "thigh.L").localRotation, Host.Bone(model, "thigh.R").localRotation));
                foreach (GameObject dust in Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Dust(Clone)"))
                {
                    // In model space the foot whose toe has the larger z is ahead, and dust from
                    // the left foot must lie at negative x.
                    bool leftAhead = model.transform.InverseTransformPoint(Host.Bone(model, "toe.L").position).z > model.transform.InverseTransformPoint(Host.Bone(model, "toe.R").position).z;
                    Assert.Equal(leftAhead, model.transform.InverseTransformPoint(dust.transform.position).x < 0f);
                    // Each dust is destroyed once checked, so later passes see only new ones.
                    Object.DestroyImmediate(dust);
                    steps++;
                }
            }
            Assert.True(swing > 20f);
            Assert.True(steps >= 2);
        }

        [Fact]
        public void LobbyDisplay_AnimatesInDisplayMode_AimingItsFixedWay()
        {
            Host.Load();
            GameObject display = Object.Instantiate(ContentAddition.SurvivorDefs.Last().displayPrefab);
            ProtogenAnimator animator = display.GetComponent<ProtogenAnimator>();

            Host.Run(1f);

            Assert.True(animator.displayMode);
            // The display aims a fixed way: its own rotation turned 8 degrees about x and -12
            // about y, applied to forward.
            Vector3 fixedAim = display.transform.rotation * Quaternion.Euler(8f, -12f, 0f) * Vector3.forward;
            Assert.True(Vector3.Dot(animator.gun.forward, fixedAim) > 0.99f);
            // A head turned away from rest shows the display is animating.
            Assert.True(Quaternion.Angle(Host.Bone(display, "Head").localRotation, Quaternion.identity) > 1f);
        }

        [Fact]
        public void Skins_PutTheirMaterialsOnTheBodyModelAndTheDisplay()
        {
            Host.Load();
            GameObject model = Host.Model(Host.SpawnProtogen());
            GameObject display = Object.Instantiate(ContentAddition.SurvivorDefs.Last().displayPrefab);

            foreach (GameObject target in new[] { model, display })
            {
                // Skin 1 must put the crimson body material on renderer 0 and the crimson gun
                // material on renderers 1 and 2.
                target.GetComponent<ModelSkinController>().ApplySkin(1);
                var infos = target.GetComponent<CharacterModel>().baseRendererInfos;
                Assert.Same(ProtoAssets.matBodyCrimson, infos[0].renderer.sharedMaterial);
                Assert.Same(ProtoAssets.matGunCrimson, infos[1].renderer.sharedMaterial);
                Assert.Same(ProtoAssets.matGunCrimson, infos[2].renderer.sharedMaterial);
            }
            // Going back to skin 0 must restore the default body material.
            model.GetComponent<ModelSkinController>().ApplySkin(0);
            Assert.Same(ProtoAssets.matBodyDefault, model.GetComponent<CharacterModel>().baseRendererInfos[0].renderer.sharedMaterial);
        }

        [Fact]
        public void ItemDisplays_RetargetCommandosParentedRulesOntoTheProtogensChildren()
        {
            Host.Load();
            Transform model = ContentAddition.SurvivorDefs.Last().bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            ChildLocator locator = model.GetComponent<ChildLocator>();
            ItemDisplayRuleSet source = ProtoAssets.LoadAsset<ItemDisplayRuleSet>("RoR2/Base/Commando/idrsCommando.asset");
            Transform commando = ProtoAssets.LoadPrefab("RoR2/Base/Commando/CommandoBody.prefab").GetComponent<ModelLocator>().modelTransform;
            ChildLocator commandoLocator = commando.GetComponent<ChildLocator>();

            ItemDisplayRule[] rules = model.GetComponent<CharacterModel>().itemDisplayRuleSet.keyAssetRuleGroups.SelectMany(g => g.displayRuleGroup.rules).ToArray();
            ItemDisplayRule[] parented = source.keyAssetRuleGroups.SelectMany(g => g.displayRuleGroup.rules)
                .Where(r => r.ruleType == ItemDisplayRuleType.ParentedPrefab).ToArray();

            // Only Commando's parented-prefab rules are carried over, one for one and in the same
            // order.
            Assert.Equal(parented.Length, rules.Length);
            // Head heights in model space set the scale: a Protogen head at 1.8 over Commando's at
            // 1.5 would give 1.2.
            float ratio = model.InverseTransformPoint(locator.FindChild("Head").position).y / commando.InverseTransformPoint(commandoLocator.FindChild("Head").position).y;
            for (int i = 0; i < rules.Length; i++)
            {
                Transform child = locator.FindChild(rules[i].childName), commandoChild = commandoLocator.FindChild(parented[i].childName);
                Assert.Equal(ItemDisplays.MapChildName(parented[i].childName), rules[i].childName);
                // No carried rule hides a limb.
                Assert.Equal(LimbFlags.None, rules[i].limbMask);
                // The item's offset from its bone, in model space, is Commando's scaled by the head heights.
                Vector3 offset = model.InverseTransformPoint(child.TransformPoint(rules[i].localPos)) - model.InverseTransformPoint(child.position);
                Vector3 commandoOffset = commando.InverseTransformPoint(commandoChild.TransformPoint(parented[i].localPos)) - commando.InverseTransformPoint(commandoChild.position);
                Assert.True(Vector3.Distance(commandoOffset * ratio, offset) < 0.001f);
            }
        }

        /// <summary>
        /// Names shared with Commando stay as they are, Base becomes Pelvis, the gun parts go to
        /// the hands, toe.L goes to FootL, and an empty or unknown name falls back to Chest.
        /// </summary>
        [Theory]
        [InlineData("Head", "Head")]
        [InlineData("Chest", "Chest")]
        [InlineData("Base", "Pelvis")]
        [InlineData("UpperArmR", "UpperArmR")]
        [InlineData("LowerArmL", "LowerArmL")]
        [InlineData("GunBarrel", "HandL")]
        [InlineData("MuzzleRight", "HandR")]
        [InlineData("ThighL", "ThighL")]
        [InlineData("CalfR", "CalfR")]
        [InlineData("toe.L", "FootL")]
        [InlineData("", "Chest")]
        [InlineData("Antenna", "Chest")]
        public void ItemDisplays_MapChildName(string commandoName, string protogenName)
        {
            Assert.Equal(protogenName, ItemDisplays.MapChildName(commandoName));
        }
    }
}
