/*
 * Builds the survivor's own assets and holds them in static fields that the rest of the mod reads
 * after Load has run. These are three embedded models, four Standard-shader materials for two
 * skins, a blank portrait and four blank skill icons. LoadPrefab and LoadAsset fetch the game's
 * content by Addressables key, blocking until the asset is loaded.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ProtogenMod.Assets
{
    // The survivor's own assets: the embedded models, the skin materials made in code, the portrait and
    // skill icons (blank: the art is missing), and the game's content read by address.
    public static class ProtoAssets
    {
        /// <summary>
        /// The parsed models are kept alongside their meshes so that callers can reach bones and
        /// markers; the pump model keeps only its mesh.
        /// </summary>
        public static PgmMesh bodyData;
        public static PgmMesh gunData;
        public static Mesh bodyMesh;
        public static Mesh gunMesh;
        public static Mesh pumpMesh;

        public static Material matBodyDefault;
        public static Material matGunDefault;
        public static Material matBodyCrimson;
        public static Material matGunCrimson;

        public static Texture portrait;
        public static Sprite iconPrimary;
        public static Sprite iconSecondary;
        public static Sprite iconUtility;
        public static Sprite iconSpecial;

        public static void Load()
        {
            // A missing resource or a malformed line throws out of Load, and the fields assigned
            // after that point stay unset.
            bodyData = PgmMesh.Read("body.pgm");
            gunData = PgmMesh.Read("gun.pgm");
            bodyMesh = bodyData.mesh;
            gunMesh = gunData.mesh;
            pumpMesh = PgmMesh.Read("pump.pgm").mesh;

            // The suit and gun colours are the ones the skin icons show.
            matBodyDefault = NewMaterial("matProtogenBody", new Color(0.92f, 0.94f, 0.96f));
            matGunDefault = NewMaterial("matProtogenGun", new Color(0.5f, 0.54f, 0.6f));
            matBodyCrimson = NewMaterial("matProtogenBodyCrimson", new Color(0.63f, 0.13f, 0.16f));
            matGunCrimson = NewMaterial("matProtogenGunCrimson", new Color(0.25f, 0.23f, 0.25f));

            portrait = new Texture2D(128, 128) { name = "texProtogenPortrait" };
            iconPrimary = BlankIcon("texProtogenPrimaryIcon");
            iconSecondary = BlankIcon("texProtogenSecondaryIcon");
            iconUtility = BlankIcon("texProtogenUtilityIcon");
            iconSpecial = BlankIcon("texProtogenSpecialIcon");
        }

        public static GameObject LoadPrefab(string key)
        {
            return LoadAsset<GameObject>(key);
        }

        public static T LoadAsset<T>(string key) where T : UnityEngine.Object
        {
            // WaitForCompletion blocks the calling thread until the load finishes, so the first
            // use of a key stalls until it is loaded.
            return Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
        }

        private static Material NewMaterial(string name, Color color)
        {
            return new Material(Shader.Find("Standard")) { name = name, color = color };
        }

        private static Sprite BlankIcon(string name)
        {
            // The sprite covers the whole 128 by 128 texture with its pivot at the centre; no
            // pixels of the texture are ever set.
            Texture2D texture = new Texture2D(128, 128) { name = name };
            return Sprite.Create(texture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
        }
    }
}
