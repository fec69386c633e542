// Stand-in for the game: character models, skins, item display rules, survivor defs and the string table.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public bool autoPopulateLightInfos;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public int invisibilityCount;

        /// <summary>
        /// Only switches renderers on or off by the invisibility count, so itemDisplayRuleSet is
        /// never read here, unlike the game's CharacterModel, which also shows item displays and
        /// overlays.
        /// </summary>
        private void LateUpdate()
        {
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (info.renderer) info.renderer.enabled = invisibilityCount <= 0;
            }
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, pair => pair.name == childName);

        public Transform FindChild(string childName)
        {
            int index = FindChildIndex(childName);
            return index >= 0 ? transformPairs[index].transform : null;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

        // Each renderer at the same path under modelObject as under rootObject gets the info's material.
        public void Apply(GameObject modelObject)
        {
            // Only materials are set, found by path, unlike the game's SkinDef, which also
            // replaces meshes and switches objects on and off.
            foreach (CharacterModel.RendererInfo info in rendererInfos)
            {
                if (!info.renderer || !rootObject) continue;
                string path = "";
                for (Transform t = info.renderer.transform; t && t != rootObject.transform; t = t.parent)
                {
                    path = path.Length == 0 ? t.name : t.name + "/" + path;
                }
                Transform target = path.Length == 0 ? modelObject.transform : modelObject.transform.Find(path);
                Renderer renderer = target ? target.GetComponent<Renderer>() : null;
                if (renderer) renderer.sharedMaterial = info.defaultMaterial;
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;

        public void ApplySkin(int skinIndex) => skins[skinIndex].Apply(gameObject);
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public GameObject footstepDustPrefab;
    }

    public class ModelPanelParameters : MonoBehaviour
    {
        public Transform focusPointTransform;
        public Transform cameraPositionTransform;
        public Quaternion modelRotation = Quaternion.identity;
        public float minDistance, maxDistance;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class ItemDef : ScriptableObject
    {
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    [Flags]
    public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16 }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }

    // The game's string table; R2API's LanguageAPI writes into it.
    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;
    }
}
