/*
 * Checks that one plug-in start adds the body, survivor, four skills with their families, six
 * entity states and two projectiles at the ends of R2API's content lists. Also checks that the
 * config file is written and that an edited value changes both text and behaviour on the next
 * start, and that the language tokens carry the config values.
 */
using System.IO;
using System.Linq;
using ProtogenMod.States;
using R2API;
using RoR2;
using Xunit;

namespace ProtogenMod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_RegistersBodySurvivorSkillsStatesAndProjectiles()
        {
            Host.Load();

            Assert.Contains("Protogen survivor loaded.", Host.Log.ToString());
            // The log of this start must mention no missing bone.
            Assert.DoesNotContain("missing bone", Host.Log.ToString());
            SurvivorDef survivor = ContentAddition.SurvivorDefs.Last();
            Assert.Same(ContentAddition.Bodies.Last(), survivor.bodyPrefab);
            Assert.Equal("ProtogenBody", survivor.bodyPrefab.name);
            // The four skills come last in primary, secondary, utility, special order, and their
            // families likewise.
            Assert.Equal(new[] { "ProtogenScattergun", "ProtogenArcDischarge", "ProtogenHardlightBarrier", "ProtogenArcSentinel" },
                ContentAddition.SkillDefs.TakeLast(4).Select(d => d.skillName));
            Assert.Equal(new[] { "ProtogenPrimaryFamily", "ProtogenSecondaryFamily", "ProtogenUtilityFamily", "ProtogenSpecialFamily" },
                ContentAddition.SkillFamilies.TakeLast(4).Select(f => f.name));
            Assert.Equal(new[] { typeof(FireScattergun), typeof(ArcDischarge), typeof(DeployBarrier), typeof(ThrowSentinel), typeof(ProtogenDeath), typeof(ProtogenSpawnTeleporterState) },
                ContentAddition.EntityStates.TakeLast(6));
            Assert.Equal(new[] { "ProtogenBarrierProjectile", "ProtogenSentinelProjectile" }, ContentAddition.Projectiles.TakeLast(2).Select(p => p.name));

            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Assert.Equal(typeof(ArcDischarge), skills.secondary.skillFamily.variants[0].skillDef.activationState.stateType);
            ChildLocator locator = survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            // Every child name the ChildLocator on the body's model must resolve.
            foreach (string name in new[] { "Muzzle", "Gun", "HandL", "HandR", "Head", "Neck", "Chest", "Stomach", "Pelvis", "Base", "UpperArmL",
                "LowerArmL", "UpperArmR", "LowerArmR", "ThighL", "CalfL", "FootL", "ThighR", "CalfR", "FootR", "Tail" })
            {
                Assert.NotNull(locator.FindChild(name));
            }
        }

        [Fact]
        public void Config_IsWrittenWithEveryOption_AndAnEditedValueWinsOnTheNextStart()
        {
            Host.Load();
            // Option lines hold " = " and comment lines start with #, so this counts the 15
            // options, such as Max Targets at its default of 10.
            string[] entries = File.ReadAllLines(Host.ConfigPath).Where(l => l.Contains(" = ") && !l.StartsWith("#")).ToArray();
            Assert.Equal(15, entries.Length);
            Assert.Contains("Max Targets = 10", entries);

            // Max Targets 2 and scattergun Damage 0.5 are written into the file, and the second
            // start must use them.
            Host.Load(("2. Arc Discharge", "Max Targets", "2"), ("1. Static Scattergun", "Damage", "0.5"));

            Assert.Contains("up to <style=cIsDamage>2</style> enemies", Language.GetString("PROTOGEN_SECONDARY_DESC"));
            Assert.Contains("7x50% damage", Language.GetString("PROTOGEN_PRIMARY_DESC"));
            CharacterBody body = Host.SpawnProtogen();
            // Three enemies 1 unit apart, 8 units ahead, with the middle one aimed at; with the
            // cap at 2, exactly two must be damaged after a second.
            HealthComponent[] enemies = { Host.SpawnEnemy(-1f, 8f), Host.SpawnEnemy(0f, 8f), Host.SpawnEnemy(1f, 8f) };
            Host.Aim(body, Host.Core(enemies[1]));
            Assert.True(Host.Use(body, 1));
            Host.Run(1f);
            Assert.Equal(2, enemies.Count(e => Host.Lost(e) > 0f));
        }

        [Fact]
        public void Language_RegistersTheTokens_WithConfigValuesInTheDescriptions()
        {
            Host.Load();

            Assert.Equal("Protogen", Language.GetString("PROTOGEN_NAME"));
            Assert.Equal("Crimson Protocol", Language.GetString("PROTOGEN_SKIN_CRIMSON_NAME"));
            // Defaults: scattergun Damage 0.6 shows as 7x60%, Max Targets 10, the barrier lasts 8
            // seconds and the sentinel deals 600%.
            Assert.Contains("7x60% damage", Language.GetString("PROTOGEN_PRIMARY_DESC"));
            Assert.Contains("up to <style=cIsDamage>10</style> enemies for <style=cIsDamage>300% damage</style>", Language.GetString("PROTOGEN_SECONDARY_DESC"));
            Assert.Contains("for <style=cIsUtility>8 seconds</style>", Language.GetString("PROTOGEN_UTILITY_DESC"));
            Assert.Contains("<style=cIsDamage>600% damage</style>", Language.GetString("PROTOGEN_SPECIAL_DESC"));
            // The last skill registered is the special, whose name token reads Arc Sentinel.
            Assert.Equal("Arc Sentinel", Language.GetString(ContentAddition.SkillDefs.Last().skillNameToken));
        }
    }
}
