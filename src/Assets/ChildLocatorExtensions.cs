using System;
using RoR2;
using UnityEngine;

namespace ProtogenMod.Assets
{
    // The game's ChildLocator is filled in the editor; the code-built model adds its children here.
    public static class ChildLocatorExtensions
    {
        public static void AddChild(this ChildLocator locator, string name, Transform transform)
        {
            ChildLocator.NameTransformPair[] pairs = locator.transformPairs;
            int count = pairs == null ? 0 : pairs.Length;
            // Resize makes a new array when there is none yet.
            Array.Resize(ref pairs, count + 1);
            pairs[count] = new ChildLocator.NameTransformPair { name = name, transform = transform };
            locator.transformPairs = pairs;
        }
    }
}
