/*
 * Builds the Protogen survivor at load time by cloning the Commando body prefab and swapping its
 * model for one assembled from ProtoAssets mesh and bone data. It then replaces the stats,
 * hurtbox, skills, skins, and the death and spawn states. Create drives the whole sequence.
 * BuildModel runs twice, once for the networked body and once for the character-select display.
 * The later steps find parts of the model through the ChildLocator names and the renderer order
 * that BuildModel sets up. Results are kept in public static fields and registered through R2API's
 * ContentAddition.
 */
using System;
using System.Reflection;
using BepInEx;
using EntityStates;
using ProtogenMod.Assets;
using ProtogenMod.States;
using RoR2;
using RoR2.Skills;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace ProtogenMod.Survivor
{
    public static class ProtogenSurvivorFactory
    {
        /// <summary>
        /// Scale of the gun pivot. Gun markers are in unscaled gun space, so offsets computed
        /// outside the pivot multiply by this value.
        /// </summary>
        public const float GunScale = 0.85f;
        /// <summary>
        /// Points in hand-bone local space where the right fist's grip centre and the left palm
        /// anchor sit.
        /// </summary>
        static readonly Vector3 FistCenterR = new Vector3(0.085f, -0.035f, 0f);
        static readonly Vector3 PalmOffsetL = new Vector3(-0.07f, -0.03f, 0f);

        public static GameObject bodyPrefab;
        public static GameObject displayPrefab;
        public static SurvivorDef survivorDef;
        public static ItemDisplayRuleSet itemDisplayRuleSet;

        /// <summary>
        /// Private GenericSkill field that AssignFamily writes; it is looked up once and used for
        /// all four slots.
        /// </summary>
        static readonly FieldInfo skillFamilyField = typeof(GenericSkill).GetField("_skillFamily", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Create()
        {
            GameObject commando = ProtoAssets.LoadPrefab("RoR2/Base/Commando/CommandoBody.prefab");
            Transform commandoModel = commando.GetComponent<ModelLocator>().modelTransform;
            // Commando's footstep sound and dust are reused when present, otherwise the ProtoVfx
            // defaults are used.
            FootstepHandler commandoFootsteps = commandoModel.GetComponent<FootstepHandler>();
            string footstepSound = commandoFootsteps ? commandoFootsteps.baseFootstepString : ProtoVfx.footstepSound;
            GameObject footstepDust = (commandoFootsteps && commandoFootsteps.footstepDustPrefab) ? commandoFootsteps.footstepDustPrefab : ProtoVfx.footstepDust;

            // Must exist before BuildModel, which assigns it to each CharacterModel it creates;
            // ItemDisplays fills it at the end of Create.
            itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.name = "idrsProtogen";

            // Only the clone is changed, so commandoModel still points at the untouched Commando
            // model after AttachModel destroys the clone's model.
            bodyPrefab = PrefabAPI.InstantiateClone(commando, "ProtogenBody", true);

            // Order matters: AttachModel installs the model in the body's ModelLocator,
            // SetupHurtboxes needs the model's ChildLocator, and SetupSkills rewires the cloned
            // skill slots.
            GameObject model = BuildModel("mdlProtogen", false, footstepSound, footstepDust);
            AttachModel(bodyPrefab, model);
            SetupBody(bodyPrefab);
            SetupHurtboxes(bodyPrefab, model);
            SetupSkills(bodyPrefab);

            // A second model built in display mode is cloned into a non-networked prefab, and the
            // temporary source is then destroyed.
            GameObject displaySource = BuildModel("ProtogenDisplay", true, footstepSound, footstepDust);
            displayPrefab = PrefabAPI.InstantiateClone(displaySource, "ProtogenDisplay", false);
            UnityEngine.Object.DestroyImmediate(displaySource);

            // Skins need the finished renderer list of the body model and add a skin controller to
            // both prefabs.
            SetupSkins(model, displayPrefab);
            ItemDisplays.Populate(itemDisplayRuleSet, commandoModel, model.transform, model.GetComponent<ChildLocator>());

            survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "Protogen";
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.displayNameToken = "PROTOGEN_NAME";
            survivorDef.descriptionToken = "PROTOGEN_DESCRIPTION";
            survivorDef.outroFlavorToken = "PROTOGEN_OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = "PROTOGEN_OUTRO_FAILURE";
            survivorDef.primaryColor = new Color(0.3f, 0.85f, 1f);
            survivorDef.desiredSortPosition = 100f;

            ContentAddition.AddBody(bodyPrefab);
            ContentAddition.AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// Assembles a model root under PrefabHolder.Root: a bone hierarchy from bodyData, a
        /// skinned body mesh bound to those bones at rest, and a scattergun with pump and muzzle in
        /// the right hand. It also adds a left-palm anchor, a ChildLocator, a CharacterModel, the
        /// ProtogenAnimator that receives the rest pose, and logbook camera parameters. The display
        /// flag is only passed on to the animator.
        /// </summary>
        static GameObject BuildModel(string name, bool display, string footstepSound, GameObject footstepDust)
        {
            PgmMesh data = ProtoAssets.bodyData;
            GameObject root = new GameObject(name);
            root.transform.SetParent(PrefabHolder.Root, false);

            Transform armature = new GameObject("ProtogenArmature").transform;
            armature.SetParent(root.transform, false);
            int boneCount = data.bones.Length;
            Transform[] bones = new Transform[boneCount];
            // All bone objects are created first, so the next loop can parent any bone to its
            // parent by index whatever the order of the data.
            for (int i = 0; i < boneCount; i++) bones[i] = new GameObject(data.bones[i].name).transform;
            Vector3[] restLocalHeads = new Vector3[boneCount];
            Vector3[] modelBoneHeads = new Vector3[boneCount];
            // A negative index from FindBone is clamped to 0, so an unknown name resolves to the
            // first bone.
            Transform B(string boneName) => bones[Mathf.Max(0, data.FindBone(boneName))];
            for (int i = 0; i < boneCount; i++)
            {
                int parent = data.bones[i].parent;
                bones[i].SetParent(parent >= 0 ? bones[parent] : armature, false);
                modelBoneHeads[i] = data.bones[i].head;
                // Bones start with identity rotation, so a bone's local position is its head minus
                // its parent's head. For example, parent head (0, 1, 0) and child head (0, 1.5,
                // 0.1) give (0, 0.5, 0.1). Root bones are placed relative to the armature.
                restLocalHeads[i] = data.bones[i].head - (parent >= 0 ? data.bones[parent].head : Vector3.zero);
                bones[i].localPosition = restLocalHeads[i];
                bones[i].localRotation = Quaternion.identity;
            }

            GameObject meshObject = new GameObject("ProtogenMesh");
            meshObject.transform.SetParent(root.transform, false);
            SkinnedMeshRenderer renderer = meshObject.AddComponent<SkinnedMeshRenderer>();
            Mesh bodyMesh = ProtoAssets.bodyMesh;
            Matrix4x4[] binds = new Matrix4x4[boneCount];
            // Each bind pose is the mesh-to-bone matrix taken while every bone is still at rest,
            // so mesh vertices follow their bones once posed. It depends only on placement
            // relative to meshObject, so both BuildModel calls write the same matrices to the
            // shared mesh.
            for (int i = 0; i < boneCount; i++) binds[i] = bones[i].worldToLocalMatrix * meshObject.transform.localToWorldMatrix;
            bodyMesh.bindposes = binds;
            renderer.sharedMesh = bodyMesh;
            renderer.bones = bones;
            renderer.rootBone = B("Root");
            renderer.sharedMaterial = ProtoAssets.matBodyDefault;
            renderer.updateWhenOffscreen = true;
            renderer.shadowCastingMode = ShadowCastingMode.On;

            Quaternion grip = Quaternion.LookRotation(Vector3.right, Vector3.forward); // gun barrel → +x, up → +z
            Transform gunPivot = new GameObject("Scattergun").transform;
            gunPivot.SetParent(B("hand.R"), false);
            gunPivot.localRotation = grip;
            gunPivot.localScale = Vector3.one * GunScale;
            // GripCenter is optional and falls back to the gun origin. PumpRest, Muzzle and
            // PumpGrip are read directly.
            Vector3 gripCenter = ProtoAssets.gunData.markers.TryGetValue("GripCenter", out var gc) ? gc : Vector3.zero;
            // Puts the GripCenter marker on FistCenterR by scaling and rotating it into hand space
            // and subtracting it. For example, GripCenter (0, 0, 0.1) scales to (0, 0, 0.085), the
            // grip turns +z into +x to give (0.085, 0, 0), and the pivot lands at (0, -0.035, 0).
            gunPivot.localPosition = FistCenterR - grip * (gripCenter * GunScale);
            gunPivot.gameObject.AddComponent<MeshFilter>().sharedMesh = ProtoAssets.gunMesh;
            MeshRenderer gunMr = gunPivot.gameObject.AddComponent<MeshRenderer>();
            gunMr.sharedMaterial = ProtoAssets.matGunDefault;

            Transform pump = new GameObject("Pump").transform;
            pump.SetParent(gunPivot, false);
            // Children of the pivot inherit its scale and rotation, so their markers are used
            // unscaled.
            pump.localPosition = ProtoAssets.gunData.markers["PumpRest"];
            pump.gameObject.AddComponent<MeshFilter>().sharedMesh = ProtoAssets.pumpMesh;
            MeshRenderer pumpMr = pump.gameObject.AddComponent<MeshRenderer>();
            pumpMr.sharedMaterial = ProtoAssets.matGunDefault;

            Transform muzzle = new GameObject("Muzzle").transform;
            muzzle.SetParent(gunPivot, false);
            muzzle.localPosition = ProtoAssets.gunData.markers["Muzzle"];

            Transform palmL = new GameObject("PalmL").transform;
            palmL.SetParent(B("hand.L"), false);
            palmL.localPosition = PalmOffsetL;

            // These names are what the rest of the code relies on: FireScattergun fires from
            // Muzzle, SetupHurtboxes parents to Stomach, and ItemDisplays receives this locator.
            ChildLocator locator = root.AddComponent<ChildLocator>();
            locator.AddChild("Muzzle", muzzle);
            locator.AddChild("Gun", gunPivot);
            locator.AddChild("HandL", palmL);
            locator.AddChild("HandR", B("hand.R"));
            locator.AddChild("Head", B("Head"));
            locator.AddChild("Neck", B("Neck"));
            locator.AddChild("Chest", B("spine.2"));
            locator.AddChild("Stomach", B("spine.1"));
            locator.AddChild("Pelvis", B("spine"));
            locator.AddChild("Base", B("Root"));
            locator.AddChild("UpperArmL", B("upper_arm.L"));
            locator.AddChild("LowerArmL", B("forearm.L"));
            locator.AddChild("UpperArmR", B("upper_arm.R"));
            locator.AddChild("LowerArmR", B("forearm.R"));
            locator.AddChild("ThighL", B("thigh.L"));
            locator.AddChild("CalfL", B("shin.L"));
            locator.AddChild("FootL", B("foot.L"));
            locator.AddChild("ThighR", B("thigh.R"));
            locator.AddChild("CalfR", B("shin.R"));
            locator.AddChild("FootR", B("foot.R"));
            locator.AddChild("Tail", B("Tail2"));

            CharacterModel characterModel = root.AddComponent<CharacterModel>();
            characterModel.autoPopulateLightInfos = true;
            characterModel.itemDisplayRuleSet = itemDisplayRuleSet;
            // The order body, gun, pump is relied on by the index-based material swaps in
            // SetupSkins.
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = ProtoAssets.matBodyDefault, defaultShadowCastingMode = ShadowCastingMode.On },
                new CharacterModel.RendererInfo { renderer = gunMr, defaultMaterial = ProtoAssets.matGunDefault, defaultShadowCastingMode = ShadowCastingMode.On },
                new CharacterModel.RendererInfo { renderer = pumpMr, defaultMaterial = ProtoAssets.matGunDefault, defaultShadowCastingMode = ShadowCastingMode.On }
            };

            // The animator receives the rest pose in both local and model space, plus the rest
            // placements of the gun and pump.
            ProtogenAnimator pa = root.AddComponent<ProtogenAnimator>();
            pa.bones = bones;
            pa.restLocalPos = restLocalHeads;
            pa.restModelPos = modelBoneHeads;
            pa.gun = gunPivot;
            pa.pump = pump;
            pa.pumpRestLocal = pump.localPosition;
            pa.pumpGripGun = ProtoAssets.gunData.markers["PumpGrip"];
            pa.gunLocalPos = gunPivot.localPosition;
            pa.gunLocalRot = grip;
            pa.displayMode = display;
            pa.footstepSound = footstepSound;
            pa.footstepDust = footstepDust;

            // Logbook framing: a focus point and a camera position in model space, with the model
            // turned 180 degrees.
            Transform focus = new GameObject("LogbookFocus").transform;
            focus.SetParent(root.transform, false);
            focus.localPosition = new Vector3(0f, 1.05f, 0f);
            Transform camPos = new GameObject("LogbookCamera").transform;
            camPos.SetParent(root.transform, false);
            camPos.localPosition = new Vector3(0f, 1.25f, 3.2f);
            ModelPanelParameters panel = root.AddComponent<ModelPanelParameters>();
            panel.focusPointTransform = focus;
            panel.cameraPositionTransform = camPos;
            panel.modelRotation = Quaternion.Euler(0f, 180f, 0f);
            panel.minDistance = 1.5f;
            panel.maxDistance = 6f;
            return root;
        }

        /// <summary>
        /// Replaces the cloned body's model with the new one, standing the model's origin at the
        /// bottom of the body's capsule. It adds an aim origin and a camera pivot above the feet
        /// when the body lacks them.
        /// </summary>
        static void AttachModel(GameObject body, GameObject model)
        {
            ModelLocator ml = body.GetComponent<ModelLocator>();
            Transform oldModel = ml.modelTransform;
            // The holder and capsule are read before the old model is destroyed, since the
            // fallback holder is the old model's parent.
            Transform holder = ml.modelBaseTransform ? ml.modelBaseTransform : oldModel.parent;
            CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
            // Bottom of the capsule in body space. For example, centre y 0 and height 1.82 give
            // -0.91, the same value used when there is no capsule.
            float feetY = capsule ? capsule.center.y - capsule.height * 0.5f : -0.91f;
            UnityEngine.Object.DestroyImmediate(oldModel.gameObject);

            model.transform.SetParent(holder, false);
            model.transform.position = body.transform.TransformPoint(new Vector3(0f, feetY, 0f));
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one;
            ml.modelTransform = model.transform;
            ml.modelBaseTransform = holder;

            CharacterDirection dir = body.GetComponent<CharacterDirection>();
            // With no animator set, CharacterDirection turns the holder, and the model rotates
            // with it as a child.
            if (dir) { dir.modelAnimator = null; dir.targetTransform = holder; }
            model.GetComponent<CharacterModel>().body = body.GetComponent<CharacterBody>();

            CharacterBody cb = body.GetComponent<CharacterBody>();
            // Created only when the clone has none. Heights count from the feet, so feetY -0.91
            // puts the aim origin at 0.64 and the camera pivot at 0.69.
            if (!cb.aimOriginTransform)
            {
                Transform aim = new GameObject("AimOrigin").transform;
                aim.SetParent(body.transform, false);
                aim.localPosition = new Vector3(0f, feetY + 1.55f, 0f);
                cb.aimOriginTransform = aim;
            }
            CameraTargetParams ctp = body.GetComponent<CameraTargetParams>();
            if (ctp && !ctp.cameraPivotTransform)
            {
                Transform pivot = new GameObject("CameraPivot").transform;
                pivot.SetParent(body.transform, false);
                pivot.localPosition = new Vector3(0f, feetY + 1.6f, 0f);
                ctp.cameraPivotTransform = pivot;
            }
        }

        /// <summary>
        /// Overwrites the cloned Commando stats. With autoCalculateLevelStats, each level past the
        /// first adds the level values, so max health is 110 at level 1 and 143 at level 2.
        /// </summary>
        static void SetupBody(GameObject body)
        {
            CharacterBody cb = body.GetComponent<CharacterBody>();
            cb.baseNameToken = "PROTOGEN_NAME";
            cb.subtitleNameToken = "PROTOGEN_SUBTITLE";
            cb.portraitIcon = ProtoAssets.portrait;
            cb.bodyColor = new Color(0.3f, 0.85f, 1f);
            cb.baseMaxHealth = 110f;
            cb.levelMaxHealth = 33f;
            cb.baseRegen = 1.5f;
            cb.levelRegen = 0.3f;
            cb.baseArmor = 10f;
            cb.levelArmor = 0f;
            cb.baseDamage = 12f;
            cb.levelDamage = 2.4f;
            cb.baseMoveSpeed = 7f;
            cb.baseAttackSpeed = 1f;
            cb.baseCrit = 1f;
            cb.baseJumpCount = 1;
            cb.sprintingSpeedMultiplier = 1.45f;
            cb.autoCalculateLevelStats = true;

            // The default crosshair is a private field and is set by reflection. If the field
            // isn't found or no crosshair asset is loaded, the cloned one stays.
            FieldInfo crosshair = typeof(CharacterBody).GetField("_defaultCrosshairPrefab", BindingFlags.NonPublic | BindingFlags.Instance);
            if (crosshair != null && ProtoVfx.crosshair) crosshair.SetValue(cb, ProtoVfx.crosshair);

            CharacterDeathBehavior death = body.GetComponent<CharacterDeathBehavior>();
            if (death) death.deathState = new SerializableEntityStateType(typeof(ProtogenDeath));
            // Any state machine that starts in the teleporter spawn state gets the Protogen
            // version; the others keep their initial state.
            foreach (EntityStateMachine esm in body.GetComponents<EntityStateMachine>())
            {
                if (esm.initialStateType.stateType == typeof(SpawnTeleporterState)) esm.initialStateType = new SerializableEntityStateType(typeof(ProtogenSpawnTeleporterState));
            }
        }

        /// <summary>
        /// Gives the body a single capsule hurtbox on the precise-entity layer, serving as both the
        /// main box and the only bullseye.
        /// </summary>
        static void SetupHurtboxes(GameObject body, GameObject model)
        {
            HealthComponent hc = body.GetComponent<HealthComponent>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            ChildLocator cl = model.GetComponent<ChildLocator>();

            GameObject box = new GameObject("MainHurtbox") { layer = LayerIndex.entityPrecise.intVal };
            // Parented to the Stomach bone so it follows the posed body. The world position is set
            // after parenting, from a model-space point 0.95 above the feet.
            box.transform.SetParent(cl.FindChild("Stomach"), false);
            box.transform.position = model.transform.TransformPoint(new Vector3(0f, 0.95f, 0.02f));
            CapsuleCollider col = box.AddComponent<CapsuleCollider>();
            // Direction 1 is the Y axis, so the capsule stands upright, 1.85 tall with radius
            // 0.36.
            col.direction = 1;
            col.radius = 0.36f;
            col.height = 1.85f;
            HurtBox hb = box.AddComponent<HurtBox>();
            hb.healthComponent = hc;
            hb.isBullseye = true;
            hb.damageModifier = HurtBox.DamageModifier.Normal;
            hb.hurtBoxGroup = group;
            // indexInGroup has to match the box's position in hurtBoxes.
            hb.indexInGroup = 0;
            group.hurtBoxes = new[] { hb };
            group.mainHurtBox = hb;
            group.bullseyeCount = 1;
        }

        static void SetupSkills(GameObject body)
        {
            // Every entity state the survivor uses is registered here, before any SkillDef refers
            // to it.
            Type[] states = { typeof(FireScattergun), typeof(ArcDischarge), typeof(DeployBarrier), typeof(ThrowSentinel), typeof(ProtogenDeath), typeof(ProtogenSpawnTeleporterState) };
            foreach (Type t in states) ContentAddition.AddEntityState(t, out _);

            SkillLocator loc = body.GetComponent<SkillLocator>();
            // GenericSkills outside the four slots are removed from the clone, and the passive
            // slot is turned off.
            foreach (GenericSkill old in body.GetComponents<GenericSkill>())
            {
                if (old != loc.primary && old != loc.secondary && old != loc.utility && old != loc.special) UnityEngine.Object.DestroyImmediate(old);
            }
            loc.passiveSkill.enabled = false;

            // Zero required and consumed stock with a 0 cooldown lets the primary start again each
            // time its state ends, while the key is held.
            SkillDef primary = Skill("ProtogenScattergun", "PRIMARY", typeof(FireScattergun), ProtoAssets.iconPrimary, 0f, InterruptPriority.Any, d =>
            {
                d.mustKeyPress = false;
                d.cancelSprintingOnActivation = true;
                d.requiredStock = 0;
                d.stockToConsume = 0;
            });
            // Cooldowns are read from config once, here; changing the values after Create does not
            // reach these SkillDefs.
            SkillDef secondary = Skill("ProtogenArcDischarge", "SECONDARY", typeof(ArcDischarge), ProtoAssets.iconSecondary, ProtoConfig.secondaryCooldown.Value, InterruptPriority.Skill, d => d.keywordTokens = new[] { "KEYWORD_STUNNING" });
            SkillDef utility = Skill("ProtogenHardlightBarrier", "UTILITY", typeof(DeployBarrier), ProtoAssets.iconUtility, ProtoConfig.utilityCooldown.Value, InterruptPriority.PrioritySkill, d =>
            {
                d.mustKeyPress = true;
                d.cancelSprintingOnActivation = false;
            });
            SkillDef special = Skill("ProtogenArcSentinel", "SPECIAL", typeof(ThrowSentinel), ProtoAssets.iconSpecial, ProtoConfig.specialCooldown.Value, InterruptPriority.PrioritySkill, d =>
            {
                d.mustKeyPress = true;
                d.keywordTokens = new[] { "KEYWORD_SHOCKING" };
            });

            AssignFamily(loc.primary, "ProtogenPrimary", primary);
            AssignFamily(loc.secondary, "ProtogenSecondary", secondary);
            AssignFamily(loc.utility, "ProtogenUtility", utility);
            AssignFamily(loc.special, "ProtogenSpecial", special);
        }

        /// <summary>
        /// Creates a one-stock SkillDef on the Weapon state machine with shared defaults, and
        /// derives the tokens from tokenKey: "PRIMARY" gives PROTOGEN_PRIMARY_NAME. configure runs
        /// before registration, so its overrides are in place when the def is added.
        /// </summary>
        static SkillDef Skill(string name, string tokenKey, Type state, Sprite icon, float cooldown, InterruptPriority priority, Action<SkillDef> configure)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = name;
            def.skillName = name;
            def.skillNameToken = "PROTOGEN_" + tokenKey + "_NAME";
            def.skillDescriptionToken = "PROTOGEN_" + tokenKey + "_DESC";
            def.keywordTokens = Array.Empty<string>();
            def.icon = icon;
            def.activationStateMachineName = "Weapon";
            def.activationState = new SerializableEntityStateType(state);
            def.interruptPriority = priority;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = 1;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.resetCooldownTimerOnUse = false;
            def.fullRestockOnAssign = true;
            def.dontAllowPastMaxStocks = false;
            def.beginSkillCooldownOnSkillEnd = false;
            def.cancelSprintingOnActivation = true;
            def.forceSprintDuringState = false;
            def.canceledFromSprinting = false;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            configure?.Invoke(def);
            ContentAddition.AddSkillDef(def);
            return def;
        }

        /// <summary>
        /// Wraps one SkillDef in a new single-variant family with no unlock and writes it into the
        /// slot's private family field by reflection. It then sets the slot name and registers the
        /// family; the variant's viewable node uses the skill name token.
        /// </summary>
        static void AssignFamily(GenericSkill slot, string familyName, SkillDef def)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = familyName + "Family";
            family.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = def,
                    unlockableDef = null,
                    viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false, null)
                }
            };
            skillFamilyField.SetValue(slot, family);
            slot.skillName = familyName;
            ContentAddition.AddSkillFamily(family);
        }

        // Default (white suit) and Crimson. Display prefab carries its own skin controller.
        static void SetupSkins(GameObject model, GameObject display)
        {
            CharacterModel cm = model.GetComponent<CharacterModel>();
            // Copies the base renderer list and swaps materials by position: 0 is the body mesh,
            // and 1 and 2 are the gun and pump, which share one gun material.
            CharacterModel.RendererInfo[] Infos(Material body, Material gun)
            {
                var infos = (CharacterModel.RendererInfo[])cm.baseRendererInfos.Clone();
                infos[0].defaultMaterial = body;
                infos[1].defaultMaterial = gun;
                infos[2].defaultMaterial = gun;
                return infos;
            }

            SkinDef defaultSkin = Skins.CreateNewSkinDef(new SkinDefParamsInfo
            {
                Name = "skinProtogenDefault",
                NameToken = "PROTOGEN_SKIN_DEFAULT_NAME",
                Icon = Skins.CreateSkinIcon(new Color(0.92f, 0.94f, 0.96f), new Color(0.5f, 0.54f, 0.6f), new Color(0.1f, 0.1f, 0.12f), new Color(0.2f, 0.8f, 1f)),
                RootObject = model,
                RendererInfos = Infos(ProtoAssets.matBodyDefault, ProtoAssets.matGunDefault)
            });

            SkinDef crimson = Skins.CreateNewSkinDef(new SkinDefParamsInfo
            {
                Name = "skinProtogenCrimson",
                NameToken = "PROTOGEN_SKIN_CRIMSON_NAME",
                Icon = Skins.CreateSkinIcon(new Color(0.63f, 0.13f, 0.16f), new Color(0.25f, 0.23f, 0.25f), new Color(0.06f, 0.05f, 0.05f), new Color(1f, 0.3f, 0.15f)),
                RootObject = model,
                RendererInfos = Infos(ProtoAssets.matBodyCrimson, ProtoAssets.matGunCrimson)
            });

            // Both controllers get the same array, so skin indices match between character select
            // and the body.
            SkinDef[] skins = { defaultSkin, crimson };
            model.AddComponent<ModelSkinController>().skins = skins;
            display.AddComponent<ModelSkinController>().skins = skins;
        }
    }
}
