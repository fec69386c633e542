/*
 * Checks the survivor's four skills end to end by loading the mod into a test host, spawning a
 * Protogen and enemies at fixed offsets, aiming, firing a skill slot and stepping time before
 * reading back damage and scene objects. Damage expectations are skill coefficients times the
 * level-1 damage stat, so they hold only while that stat stays 12. Each tuple passed to Host.Load
 * sets one config entry by section, key and value before the skills are built, which is how tests
 * switch logging, target caps, blocking and durations.
 */
using System.Linq;
using ProtogenMod.Components;
using ProtogenMod.Survivor;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace ProtogenMod.Tests
{
    public class SkillTests
    {
        // The Protogen's damage stat at level 1.
        const float Damage = 12f;

        [Fact]
        public void Primary_FiresEveryPelletForItsCoefficient_AndBlooms()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent enemy = Host.SpawnEnemy(0f, 3f);
            Host.Aim(body, Host.Core(enemy));

            // Slot 0 is the primary. Use reports whether the skill fired, and the short Run lets
            // the pellets land before damage is read.
            Assert.True(Host.Use(body, 0));
            Host.Run(0.1f);

            // Point blank, all 7 pellets land.
            Assert.Equal(7 * 0.6f * Damage, Host.Lost(enemy), 0.01f);
            Assert.True(body.spreadBloomAngle > 0f);
            // With logging left at its default, the primary writes none of its debug lines.
            Assert.DoesNotContain("Scattergun:", Host.Log.ToString());
        }

        [Fact]
        public void Primary_DebugLoggingReportsTheHits_AndLeavesTheDamageAlone()
        {
            Host.Load(("0. Debug", "Debug Logging", "true"));
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent enemy = Host.SpawnEnemy(0f, 3f);
            Host.Aim(body, Host.Core(enemy));

            Host.Use(body, 0);
            Host.Run(0.1f);

            Assert.Contains("hits 7: ", Host.Log.ToString());
            // The same 50.4 as the plain shot shows that turning on logging changes no damage.
            Assert.Equal(7 * 0.6f * Damage, Host.Lost(enemy), 0.01f);
        }

        [Fact]
        public void Secondary_ChainsToEveryEnemyInRange_AndDrawsTheLocalBolt()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            // The fourth enemy stands farther back and to the side, so it is reached by chaining
            // rather than by the aimed bolt.
            HealthComponent[] enemies = { Host.SpawnEnemy(-3f, 8f), Host.SpawnEnemy(0f, 8f), Host.SpawnEnemy(3f, 8f), Host.SpawnEnemy(6f, 10f) };
            Host.Aim(body, Host.Core(enemies[1]));

            Assert.True(Host.Use(body, 1));
            // Steps 0.02 s at a time for at most one second and stops as soon as the aimed enemy
            // is hurt, so the bolt's visual is inspected while it still exists.
            for (int i = 0; i < 50 && Host.Lost(enemies[1]) == 0f; i++) Host.Run(0.02f);

            // Every enemy takes exactly 3 × 12 = 36, so chained hits do full damage rather than
            // falling off.
            Assert.All(enemies, e => Assert.Equal(3f * Damage, Host.Lost(e), 0.01f));
            LocalZap zap = Object.FindObjectsOfType<LocalZap>().Single();
            Assert.Equal(12, zap.GetComponent<LineRenderer>().positionCount);
            Host.Run(0.3f);
            // After another 0.3 s the local bolt has removed itself.
            Assert.Empty(Object.FindObjectsOfType<LocalZap>());
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 1)]
        [InlineData(3, 3)]
        public void Secondary_MaxTargetsCountsTheFirstHit(int maxTargets, int hit)
        {
            // A cap of 0 behaves like 1: the first hit always lands and counts toward the cap, so
            // a cap of 3 hits three of the four.
            Host.Load(("2. Arc Discharge", "Max Targets", maxTargets.ToString()));
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent[] enemies = { Host.SpawnEnemy(-2f, 8f), Host.SpawnEnemy(0f, 8f), Host.SpawnEnemy(2f, 8f), Host.SpawnEnemy(4f, 8f) };
            Host.Aim(body, Host.Core(enemies[1]));

            Host.Use(body, 1);
            Host.Run(1f);

            Assert.Equal(hit, enemies.Count(e => Host.Lost(e) > 0f));
            Assert.True(Host.Lost(enemies[1]) > 0f);
        }

        [Fact]
        public void Utility_PlacesTheFieldAhead_HurtsWhoIsInside_RisesAndEndsAfterItsDuration()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent inside = Host.SpawnEnemy(4f, 6f), behind = Host.SpawnEnemy(0f, 10f);
            Host.Aim(body, new Vector3(0f, 1f, 20f));

            Assert.True(Host.Use(body, 2));
            Host.Run(0.6f);

            BarrierController barrier = Object.FindObjectsOfType<BarrierController>().Single();
            // The field lands 6 units along the aim, on the ground at the owner's feet rather than
            // at aim height.
            Assert.Equal(6f, barrier.transform.position.z, 0.01f);
            Assert.Equal(body.footPosition.y, barrier.transform.position.y, 0.01f);
            Assert.Equal(2.5f * Damage, Host.Lost(inside), 0.01f);
            Assert.Equal(0f, Host.Lost(behind));
            // After 0.6 s the visual has fully risen to unit height, and it is the spawned
            // object's own copy, so animating it leaves the prefab untouched.
            Assert.Equal(1f, barrier.visualRoot.localScale.y, 0.01f);
            Assert.NotSame(Projectiles.barrierPrefab.GetComponent<BarrierController>().visualRoot, barrier.visualRoot);

            // Total elapsed time becomes duration − 0.1 s, when the visual is already sinking; 0.5
            // s more passes the duration and the object is destroyed, which Unity's bool
            // conversion reports as false.
            Host.Run(ProtoConfig.utilityDuration.Value - 0.7f);
            Assert.True(barrier.visualRoot.localScale.y < 1f);
            Host.Run(0.5f);
            Assert.False(barrier);
        }

        [Fact]
        public void Utility_HitsEachEnemyAtMostEveryHalfSecond_AndSparesTheOwnerAndAllies()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent enemy = Host.SpawnEnemy(-2f, 6f), ally = Host.SpawnEnemy(2f, 6f, TeamIndex.Player);
            Host.Aim(body, new Vector3(0f, 1f, 20f));
            Host.Use(body, 2);
            Host.Run(0.2f);
            // The owner walks into its own field.
            body.transform.position = new Vector3(0f, 0f, 6f);

            Host.Run(1f);

            // Ten sweeps, two of them half a second apart.
            Assert.Equal(2 * 2.5f * Damage, Host.Lost(enemy), 0.01f);
            Assert.Equal(0f, Host.Lost(ally));
            Assert.Equal(0f, Host.Lost(body.GetComponent<HealthComponent>()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Utility_DeletesHostileProjectilesOnlyWhenBlockingIsOn(bool blocks)
        {
            Host.Load(("3. Hardlight Barrier", "Blocks Projectiles", blocks ? "true" : "false"));
            CharacterBody body = Host.SpawnProtogen();
            GameObject hostile = Projectile(TeamIndex.Monster, -2f), friendly = Projectile(TeamIndex.Player, 2f);
            Host.Aim(body, new Vector3(0f, 1f, 20f));

            Host.Use(body, 2);
            Host.Run(0.6f);

            // A destroyed projectile converts to false, so the hostile bolt is gone exactly when
            // blocking is on, and a friendly one always survives.
            Assert.Equal(blocks, !hostile);
            Assert.True(friendly);
        }

        /// <summary>
        /// Builds a bare projectile inside the field's footprint, 6 units ahead, on the projectile
        /// layer with a team filter and collider so the field can find it and judge whose side it
        /// is on.
        /// </summary>
        static GameObject Projectile(TeamIndex team, float x)
        {
            var go = new GameObject("Bolt") { layer = LayerIndex.projectile.intVal };
            go.transform.position = new Vector3(x, 1f, 6f);
            go.AddComponent<TeamFilter>().teamIndex = team;
            go.AddComponent<ProjectileController>();
            go.AddComponent<SphereCollider>().radius = 0.2f;
            return go;
        }

        [Fact]
        public void Utility_AimedStraightUp_FallsBackToTheBodysFacing()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            body.GetComponent<CharacterDirection>().forward = Vector3.right;
            // Aiming straight up gives no usable horizontal direction, so placement falls back to
            // the body's facing, set here to +x.
            body.inputBank.aimDirection = Vector3.up;

            Host.Use(body, 2);
            Host.Run(0.2f);

            BarrierController barrier = Object.FindObjectsOfType<BarrierController>().Single();
            Assert.Equal(6f, barrier.transform.position.x, 0.01f);
            Assert.Equal(0f, barrier.transform.position.z, 0.01f);
            Assert.True(Vector3.Dot(barrier.transform.forward, Vector3.right) > 0.999f);
        }

        [Fact]
        public void Special_SentinelZapsTheNearestEnemy_AndBlastsOnceWhenItExpires()
        {
            // A 1.5 s duration lets the 2.5 s of running cover both zapping and expiry.
            Host.Load(("4. Arc Sentinel", "Duration", "1.5"));
            CharacterBody body = Host.SpawnProtogen();
            HealthComponent enemy = Host.SpawnEnemy(0f, 6f);
            Host.Aim(body, Host.Core(enemy));

            Assert.True(Host.Use(body, 3));
            Host.Run(1f);
            Assert.True(Host.Lost(enemy) > 0f);
            Host.Run(1.5f);

            Assert.Empty(Object.FindObjectsOfType<ArcSentinelController>());
            // Whole zaps of 110% plus exactly one blast of 600%.
            float zaps = (Host.Lost(enemy) - 6f * Damage) / (1.1f * Damage);
            Assert.InRange(zaps, 0.99f, 10f);
            Assert.Equal(Mathf.Round(zaps), zaps, 0.01f);
        }

        [Fact]
        public void Special_SentinelHopsAwayFromTheTargetItJustZapped()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            // Too far apart for a zap's bounces to reach the other.
            HealthComponent left = Host.SpawnEnemy(-11f, 8f), right = Host.SpawnEnemy(11f, 8f);
            Host.Aim(body, Host.Core(left));

            Host.Use(body, 3);
            Host.Run(4f);

            Assert.True(Host.Lost(left) > 0f);
            Assert.True(Host.Lost(right) > 0f);
        }

        [Fact]
        public void Special_SentinelOrbitsTheOwnerWithNoEnemyAround()
        {
            Host.Load();
            CharacterBody body = Host.SpawnProtogen();
            body.inputBank.aimDirection = Vector3.forward;

            Host.Use(body, 3);
            Host.Run(3f);

            Vector3 orb = Object.FindObjectsOfType<ArcSentinelController>().Single().transform.position;
            // With no targets the orb stays between 1.5 and 3.5 units from the owner's core after
            // three seconds.
            Assert.InRange(Vector3.Distance(orb, body.corePosition), 1.5f, 3.5f);
        }
    }
}
