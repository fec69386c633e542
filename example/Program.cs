// The start: does the host's part (BepInEx loads the plug-in, the game spawns bodies and presses the skill
// keys), then prints what each of the four skills did to a wave of enemies.
using System;
using System.Linq;
using ProtogenMod;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

// BepInEx adds each plug-in as a component of its manager object, so Awake runs here.
new GameObject("BepInEx_Manager").AddComponent<ProtogenPlugin>();

SurvivorDef survivor = ContentAddition.SurvivorDefs.LastOrDefault();
if (survivor == null)
{
    Console.WriteLine("The survivor was not registered.");
    return 1;
}
GameObject player = UnityEngine.Object.Instantiate(survivor.bodyPrefab, Vector3.zero, Quaternion.identity);
CharacterBody body = player.GetComponent<CharacterBody>();
Console.WriteLine($"Spawned {Language.GetString(body.baseNameToken)}, {Language.GetString(body.subtitleNameToken)}.");
GameObject commando = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();

void Run(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / Time.fixedDeltaTime));

// One wave of enemies a skill, six units ahead, so each skill's damage shows on its own.
SkillLocator skills = player.GetComponent<SkillLocator>();
var slots = new[] { skills.primary, skills.secondary, skills.utility, skills.special };
float[] seconds = { 1f, 1f, ProtoConfig.utilityDuration.Value + 1f, ProtoConfig.specialDuration.Value + 1f };
for (int s = 0; s < slots.Length; s++)
{
    HealthComponent[] enemies = Enumerable.Range(0, 3).Select(i =>
    {
        GameObject enemy = UnityEngine.Object.Instantiate(commando, new Vector3(-1.5f + 1.5f * i, 0f, 6f), Quaternion.identity);
        enemy.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
        return enemy.GetComponent<HealthComponent>();
    }).ToArray();
    Run(0.1f);
    body.inputBank.aimDirection = (enemies[1].body.corePosition - body.inputBank.aimOrigin).normalized;
    bool used = slots[s].ExecuteIfReady();
    Run(seconds[s]);
    Console.WriteLine($"{Language.GetString(slots[s].skillDef.skillNameToken)}{(used ? "" : " (not ready)")}: enemy health " +
        string.Join(", ", enemies.Select(e => $"{e.health:0.#}/{e.fullHealth:0}{(e.alive ? "" : " dead")}")));
    foreach (HealthComponent enemy in enemies)
    {
        UnityEngine.Object.Destroy(enemy.gameObject);
    }
}
return 0;
