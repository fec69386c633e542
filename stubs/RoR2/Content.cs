// Stand-in for the game's content served by address: a plain Commando body and its item display rules.
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace RoR2
{
    internal static class GameContent
    {
        private const string CommandoBodyKey = "RoR2/Base/Commando/CommandoBody.prefab";
        private const string CommandoItemDisplaysKey = "RoR2/Base/Commando/idrsCommando.asset";

        private static Transform holder;
        private static GameObject commandoBody;
        private static ItemDisplayRuleSet commandoItemDisplays;

        // Null for keys that are not served. The content is built on first use, under an inactive holder.
        public static Object Load(string key)
        {
            // The Addressables system fails the load of an unknown key with an invalid-key error,
            // where this stub quietly gives null.
            if (key != CommandoBodyKey && key != CommandoItemDisplaysKey) return null;
            if (!holder)
            {
                GameObject holderObject = new GameObject("GameContent");
                holderObject.SetActive(false);
                Object.DontDestroyOnLoad(holderObject);
                holder = holderObject.transform;
                commandoBody = BuildCommandoBody();
                commandoItemDisplays = BuildCommandoItemDisplays();
            }
            return key == CommandoBodyKey ? commandoBody : (Object)commandoItemDisplays;
        }

        private static Transform Child(string name, Transform parent, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        private static GameObject BuildCommandoBody()
        {
            GameObject body = Child("CommandoBody", holder, Vector3.zero).gameObject;
            body.AddComponent<NetworkIdentity>();
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.subtitleNameToken = "COMMANDO_BODY_SUBTITLE";
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 33f;
            characterBody.baseRegen = 1f;
            characterBody.levelRegen = 0.2f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseJumpCount = 1;
            characterBody.sprintingSpeedMultiplier = 1.45f;
            characterBody.autoCalculateLevelStats = true;
            characterBody.aimOriginTransform = Child("AimOrigin", body.transform, new Vector3(0f, 0.6f, 0f));
            HealthComponent health = body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            body.AddComponent<InputBankTest>();
            body.AddComponent<CharacterMotor>();
            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            body.AddComponent<CameraTargetParams>();
            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            GenericSkill[] skills = new GenericSkill[5];
            // These slots are given no skill family here, unlike the game's Commando, whose slots
            // carry its four skills.
            for (int i = 0; i < skills.Length; i++) skills[i] = body.AddComponent<GenericSkill>();
            skillLocator.primary = skills[0];
            skillLocator.secondary = skills[1];
            skillLocator.utility = skills[2];
            skillLocator.special = skills[3];
            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.center = Vector3.zero;
            capsule.height = 1.82f;
            capsule.radius = 0.5f;

            // The model stands with its feet at the capsule's bottom, facing +z, its right side on +x.
            Transform modelBase = Child("ModelBase", body.transform, Vector3.zero);
            // The model gets no Animator, unlike the game's Commando model, and the bones below
            // are empty objects set at fixed points rather than a rig.
            Transform model = Child("mdlCommandoDualies", modelBase, new Vector3(0f, -0.91f, 0f));
            modelLocator.modelTransform = model;
            modelLocator.modelBaseTransform = modelBase;
            direction.targetTransform = modelBase;

            var pairs = new List<ChildLocator.NameTransformPair>();
            Transform Bone(string name, Transform parent, float x, float y, float z)
            {
                Transform bone = Child(name, parent, Vector3.zero);
                bone.position = model.TransformPoint(new Vector3(x, y, z));
                pairs.Add(new ChildLocator.NameTransformPair { name = name, transform = bone });
                return bone;
            }
            Transform pelvis = Bone("Pelvis", model, 0f, 0.95f, 0f);
            Transform chest = Bone("Chest", Bone("Stomach", pelvis, 0f, 1.1f, 0f), 0f, 1.3f, 0f);
            Bone("Head", chest, 0f, 1.62f, 0f);
            foreach ((string side, string muzzle, float x) in new[] { ("L", "MuzzleLeft", -1f), ("R", "MuzzleRight", 1f) })
            {
                Transform hand = Bone("Hand" + side, Bone("LowerArm" + side, Bone("UpperArm" + side, chest, 0.2f * x, 1.45f, 0f), 0.25f * x, 1.17f, 0f), 0.28f * x, 0.92f, 0.02f);
                Bone(muzzle, Bone("Gun" + side, hand, 0.28f * x, 0.9f, 0.1f), 0.28f * x, 0.95f, 0.35f);
                Bone("Foot" + side, Bone("Calf" + side, Bone("Thigh" + side, pelvis, 0.12f * x, 0.9f, 0f), 0.12f * x, 0.5f, 0f), 0.12f * x, 0.08f, 0.05f);
            }
            model.gameObject.AddComponent<ChildLocator>().transformPairs = pairs.ToArray();
            model.gameObject.AddComponent<FootstepHandler>().baseFootstepString = "Play_player_footstep";

            // The renderer has no mesh and no bones, so it draws nothing, unlike the game's
            // skinned Commando mesh.
            SkinnedMeshRenderer renderer = Child("CommandoMesh", model, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            Material material = new Material(Shader.Find("Standard")) { name = "matCommando" };
            renderer.sharedMaterial = material;
            CharacterModel characterModel = model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = material, defaultShadowCastingMode = ShadowCastingMode.On }
            };

            HurtBoxGroup group = model.gameObject.AddComponent<HurtBoxGroup>();
            Transform box = Child("HurtBox", chest, Vector3.zero);
            box.position = model.TransformPoint(new Vector3(0f, 1.2f, 0f));
            box.gameObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider boxCollider = box.gameObject.AddComponent<CapsuleCollider>();
            boxCollider.radius = 0.4f;
            boxCollider.height = 1.6f;
            HurtBox hurtBox = box.gameObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.isBullseye = true;
            hurtBox.hurtBoxGroup = group;
            hurtBox.indexInGroup = 0;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            return body;
        }

        private static ItemDisplayRuleSet BuildCommandoItemDisplays()
        {
            ItemDisplayRule Rule(string childName, Vector3 localPos, Vector3 localAngles, float scale) => new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                childName = childName,
                localPos = localPos,
                localAngles = localAngles,
                localScale = Vector3.one * scale
            };
            ItemDisplayRuleSet.KeyAssetRuleGroup Group(string itemName, params ItemDisplayRule[] rules)
            {
                ItemDef item = ScriptableObject.CreateInstance<ItemDef>();
                item.name = itemName;
                // Each follower prefab is an empty object, unlike the game's display prefabs,
                // which carry the item's model.
                GameObject follower = Child("Display" + itemName, holder, Vector3.zero).gameObject;
                for (int i = 0; i < rules.Length; i++)
                {
                    if (rules[i].ruleType == ItemDisplayRuleType.ParentedPrefab) rules[i].followerPrefab = follower;
                }
                return new ItemDisplayRuleSet.KeyAssetRuleGroup { keyAsset = item, displayRuleGroup = new DisplayRuleGroup { rules = rules } };
            }

            ItemDisplayRuleSet set = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            set.name = "idrsCommando";
            set.keyAssetRuleGroups = new[]
            {
                Group("Visor", Rule("Head", new Vector3(0f, 0.1f, 0.12f), Vector3.zero, 0.3f)),
                Group("Badge", Rule("Chest", new Vector3(0.1f, 0.05f, 0.15f), new Vector3(0f, 0f, 15f), 0.2f)),
                Group("KneePads", Rule("ThighL", new Vector3(0f, -0.3f, 0.08f), new Vector3(10f, 0f, 0f), 0.25f),
                    Rule("ThighR", new Vector3(0f, -0.3f, 0.08f), new Vector3(10f, 0f, 0f), 0.25f)),
                Group("Scope", Rule("GunR", new Vector3(0f, 0.06f, 0.05f), new Vector3(0f, 90f, 0f), 0.15f)),
                Group("Bracer", Rule("LowerArmL", new Vector3(0f, -0.12f, 0f), new Vector3(0f, 0f, 90f), 0.2f),
                    new ItemDisplayRule { ruleType = ItemDisplayRuleType.LimbMask, limbMask = LimbFlags.LeftArm })
            };
            return set;
        }
    }
}
