// Replaces R2API's ContentAddition: registered content is kept in lists that the host reads.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        /// <summary>
        /// Registered content only goes into these lists in this stub; R2API itself adds it to a
        /// content pack that the game loads.
        /// </summary>
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<SurvivorDef> SurvivorDefs = new List<SurvivorDef>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<Type> EntityStates = new List<Type>();
        public static readonly List<GameObject> Projectiles = new List<GameObject>();

        public static bool AddBody(GameObject bodyPrefab) => Add(Bodies, bodyPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(SurvivorDefs, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => Add(SkillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(SkillFamilies, skillFamily);
        public static bool AddProjectile(GameObject projectilePrefab) => Add(Projectiles, projectilePrefab);

        public static bool AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = Add(EntityStates, entityStateType);
            return wasAdded;
        }

        // The same content is registered once.
        private static bool Add<T>(List<T> list, T item)
        {
            if (list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }
    }
}
