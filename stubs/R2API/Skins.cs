// Replaces R2API's Skins: a SkinDef made from its parameters, and a skin icon made from four colours.
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefParamsInfo skin)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skin.Name;
            skinDef.nameToken = skin.NameToken;
            skinDef.icon = skin.Icon;
            skinDef.rootObject = skin.RootObject;
            skinDef.rendererInfos = skin.RendererInfos;
            return skinDef;
        }

        // A square cut along its diagonals: each colour fills the triangle on its side.
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 16;
            Texture2D texture = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x + 0.5f - size / 2f;
                    float dy = y + 0.5f - size / 2f;
                    texture.SetPixel(x, y, Mathf.Abs(dx) > Mathf.Abs(dy) ? (dx > 0f ? right : left) : (dy > 0f ? top : bottom));
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }

    public class SkinDefParamsInfo
    {
        public string Name;
        public string NameToken;
        public Sprite Icon;
        public GameObject RootObject;
        public CharacterModel.RendererInfo[] RendererInfos;
    }
}
