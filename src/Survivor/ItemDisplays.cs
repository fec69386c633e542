/*
 * Builds the protogen's item display rules at setup time by reading Commando's rule set and
 * writing a new array of key asset groups into the target set. Populate drives the work: HeightOf
 * supplies the two heights for the scale ratio, MapChildName picks each destination bone, and Div
 * with Safe divides per axis without dividing by zero. When Commando's set or its ChildLocator is
 * missing, the target gets an empty array instead of keeping its previous groups.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using ProtogenMod.Assets;

namespace ProtogenMod.Survivor
{
    // Retargets Commando's item display rule set onto the protogen's bone hierarchy.
    //
    // Each parented prefab rule keeps its item and prefab; its child name is mapped to the matching
    // protogen bone, and its position, rotation and scale are converted from the commando bone's
    // space into the protogen bone's space, scaled by the ratio of the two models' head heights.
    public static class ItemDisplays
    {
        public static void Populate(ItemDisplayRuleSet target, Transform commandoModel, Transform protogenModel,
            ChildLocator protogenLocator)
        {
            ItemDisplayRuleSet src = ProtoAssets.LoadAsset<ItemDisplayRuleSet>("RoR2/Base/Commando/idrsCommando.asset");
            ChildLocator srcLocator = commandoModel ? commandoModel.GetComponent<ChildLocator>() : null;

            if (!src || !srcLocator || src.keyAssetRuleGroups == null)
            {
                Log.Warning("Commando item displays unavailable; the protogen will have no item displays.");
                // Even on this path the target receives an empty array, so it never keeps a null
                // group list from this call.
                target.keyAssetRuleGroups = new ItemDisplayRuleSet.KeyAssetRuleGroup[0];
                return;
            }

            float commandoHeight = HeightOf(commandoModel, srcLocator.FindChild("Head"));
            float protogenHeight = HeightOf(protogenModel, protogenLocator.FindChild("Head"));
            // Example: a Commando head at local y 1.5 and a protogen head at 1.8 give a ratio of
            // 1.2. A Commando height of 0.01 or less falls back to 1.
            float scaleRatio = commandoHeight > 0.01f ? protogenHeight / commandoHeight : 1f;

            var outGroups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            int retargeted = 0;

            foreach (var group in src.keyAssetRuleGroups)
            {
                // Groups without a key asset or without rules are skipped entirely.
                if (!group.keyAsset || group.displayRuleGroup.rules == null) continue;

                var newRules = new List<ItemDisplayRule>();
                foreach (var rule in group.displayRuleGroup.rules)
                {
                    // Only parented prefab displays are retargeted.
                    if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;

                    Transform srcChild = srcLocator.FindChild(rule.childName);
                    string protogenChildName = MapChildName(rule.childName);
                    Transform protoChild = protogenLocator.FindChild(protogenChildName);

                    // Rules whose bone is missing on either model are dropped without a warning.
                    if (!srcChild || !protoChild) continue;

                    // The steps are: express the rule's offset and rotation in Commando model
                    // space, take the offset from the Commando bone, scale it by the ratio, place
                    // it at the protogen bone, then convert the result back into that bone's local
                    // frame.
                    Matrix4x4 srcChildToScaled = commandoModel.worldToLocalMatrix * srcChild.localToWorldMatrix;

                    Vector3 positionInSrcParent = srcChildToScaled.MultiplyPoint3x4(rule.localPos);
                    Quaternion rotationInSrcParent = Quaternion.Inverse(commandoModel.rotation)
                        * srcChild.rotation * Quaternion.Euler(rule.localAngles);
                    // This is the bone's scale relative to the model root, per axis.
                    Vector3 srcScale = Div(srcChild.lossyScale, commandoModel.lossyScale);

                    Vector3 srcLoc = commandoModel.InverseTransformPoint(srcChild.position);
                    Vector3 protoLoc = protogenModel.InverseTransformPoint(protoChild.position);

                    Vector3 toScaledSpace = protoLoc + (positionInSrcParent - srcLoc) * scaleRatio;
                    Quaternion protoToScaled = Quaternion.Inverse(protogenModel.rotation) * protoChild.rotation;
                    Vector3 protoScale = Div(protoChild.lossyScale, protogenModel.lossyScale);

                    ItemDisplayRule newRule = rule;
                    newRule.childName = protogenChildName;
                    // The bone's rotation is undone first, then its scale, so localPos ends up in
                    // the protogen bone's local units.
                    newRule.localPos = Quaternion.Inverse(protoToScaled) * (toScaledSpace - protoLoc);
                    newRule.localPos = Div(newRule.localPos, protoScale);
                    newRule.localAngles = (Quaternion.Inverse(protoToScaled) * rotationInSrcParent).eulerAngles;
                    // Example: a localScale of 1, a Commando bone relative scale of 1, a ratio of
                    // 1.2 and a protogen bone relative scale of 2 give 1 × 1 × 1.2 / 2 = 0.6 on
                    // each axis.
                    newRule.localScale = Div(Vector3.Scale(rule.localScale, srcScale) * scaleRatio, protoScale);
                    // The limb mask is cleared, so no limb hiding carries over from the source
                    // rule.
                    newRule.limbMask = LimbFlags.None;

                    newRules.Add(newRule);
                    retargeted++;
                }

                // Groups left with no rules after filtering are dropped from the output.
                if (newRules.Count > 0)
                {
                    outGroups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
                    {
                        keyAsset = group.keyAsset,
                        displayRuleGroup = new DisplayRuleGroup { rules = newRules.ToArray() }
                    });
                }
            }

            target.keyAssetRuleGroups = outGroups.ToArray();
            Log.Info($"Retargeted {retargeted} item display rules from Commando (scale {scaleRatio:0.00}).");
        }

        private static float HeightOf(Transform model, Transform head)
        {
            // Returns 0 when either transform is missing. On the Commando side, this triggers the
            // ratio fallback to 1.
            if (!model || !head) return 0f;
            return model.InverseTransformPoint(head.position).y;
        }

        private static Vector3 Div(Vector3 a, Vector3 b)
        {
            // Example: Div((2, 4, 6), (2, 0, 3)) gives (1, 4, 2), because Safe turns the zero
            // divisor into 1.
            return new Vector3(a.x / Safe(b.x), a.y / Safe(b.y), a.z / Safe(b.z));
        }

        private static float Safe(float v) => Mathf.Abs(v) < 1e-5f ? 1f : v;

        // Best-effort bone name mapping from the commando hierarchy to the protogen hierarchy.
        // Names ending in "l" or containing "left" map to the left side on the protogen.
        public static string MapChildName(string name)
        {
            // Null or empty names go to Chest, as does any name that matches none of the checks
            // below.
            if (string.IsNullOrEmpty(name)) return "Chest";
            string n = name.ToLowerInvariant();
            // This is a left-side test on the lowercased name. For example, "HandL" becomes
            // "handl", ends in "l" and maps to HandL, while "MuzzleGun" has no left marker and
            // maps to HandR.
            bool left = n.EndsWith("l") || n.Contains("left") || n.EndsWith(".l");

            // Checks run in order and the first match wins, so a name containing both "head" and
            // another bone word maps to Head.
            if (n.Contains("head")) return "Head";
            if (n.Contains("neck")) return "Neck";
            if (n.Contains("chest")) return "Chest";
            if (n.Contains("stomach")) return "Stomach";
            if (n.Contains("pelvis") || n == "base" || n.Contains("hip")) return "Pelvis";
            if (n.Contains("upperarm")) return left ? "UpperArmL" : "UpperArmR";
            if (n.Contains("lowerarm") || n.Contains("forearm")) return left ? "LowerArmL" : "LowerArmR";
            if (n.Contains("hand") || n.Contains("gun") || n.Contains("muzzle")) return left ? "HandL" : "HandR";
            if (n.Contains("thigh")) return left ? "ThighL" : "ThighR";
            if (n.Contains("calf") || n.Contains("shin")) return left ? "CalfL" : "CalfR";
            if (n.Contains("foot") || n.Contains("toe")) return left ? "FootL" : "FootR";
            return "Chest";
        }
    }
}
