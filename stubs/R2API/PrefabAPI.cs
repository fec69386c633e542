// Replaces R2API's PrefabAPI: a clone kept as a prefab under an inactive holder, so it never ticks,
// while Instantiate of it gives an active object.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        private static Transform holder;

        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder)
            {
                GameObject go = new GameObject("PrefabAPIHolder");
                go.SetActive(false);
                Object.DontDestroyOnLoad(go);
                holder = go.transform;
            }
            GameObject clone = Object.Instantiate(g, holder);
            clone.name = nameToSet;
            return clone;
        }
    }
}
