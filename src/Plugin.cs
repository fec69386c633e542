/*
 * Registers the survivor mod with BepInEx. On load, the plugin stores itself as a singleton, sets
 * up a logger that tolerates being called before setup, and binds every tunable value to the
 * config file. It then runs the asset, text, effect, projectile and survivor setup in a fixed
 * order. ProtoConfig holds the bound entries as static fields, which later steps such as Tokens
 * read through Value. Any exception during setup is caught and logged, so the remaining steps are
 * skipped while the plugin itself stays loaded.
 */
using BepInEx;
using BepInEx.Configuration;
using ProtogenMod.Assets;
using ProtogenMod.Survivor;
using R2API;

namespace ProtogenMod
{
    /// <summary>
    /// These static entries stay null until Init runs, so reading Value before then throws a
    /// NullReferenceException.
    /// </summary>
    public static class ProtoConfig
    {
        public static ConfigEntry<int> primaryPellets;
        public static ConfigEntry<float> primaryDamage;
        public static ConfigEntry<float> primaryDuration;

        public static ConfigEntry<int> secondaryTargets;
        public static ConfigEntry<float> secondaryDamage;
        public static ConfigEntry<float> secondaryCooldown;

        public static ConfigEntry<float> utilityDamage;
        public static ConfigEntry<float> utilityDuration;
        public static ConfigEntry<float> utilityCooldown;
        public static ConfigEntry<bool> utilityBlocksProjectiles;

        public static ConfigEntry<float> specialDamage;
        public static ConfigEntry<float> specialDuration;
        public static ConfigEntry<float> specialCooldown;
        public static ConfigEntry<float> specialFinalBlastDamage;

        public static ConfigEntry<bool> debugLogging;

        public static void Init(ConfigFile cfg)
        {
            // Section names carry a numeric prefix in slot order, from 0 for debug through 4 for
            // the special. Each Bind returns the saved value when the key already exists in the
            // file, otherwise the default given here.
            debugLogging = cfg.Bind("0. Debug", "Debug Logging", false,
                "Log extra information about skill hits (for troubleshooting).");

            primaryPellets = cfg.Bind("1. Static Scattergun", "Pellets", 7, "Pellets per shot.");
            primaryDamage = cfg.Bind("1. Static Scattergun", "Damage", 0.6f, "Damage coefficient per pellet (0.6 = 60%).");
            primaryDuration = cfg.Bind("1. Static Scattergun", "Fire Interval", 0.85f, "Seconds between shots at base attack speed.");

            secondaryTargets = cfg.Bind("2. Arc Discharge", "Max Targets", 10, "How many enemies the chain lightning can hit.");
            secondaryDamage = cfg.Bind("2. Arc Discharge", "Damage", 3.0f, "Damage coefficient per enemy hit.");
            secondaryCooldown = cfg.Bind("2. Arc Discharge", "Cooldown", 5f, "Cooldown in seconds.");

            utilityDamage = cfg.Bind("3. Hardlight Barrier", "Damage", 2.5f, "Damage coefficient dealt to enemies passing through the barrier.");
            utilityDuration = cfg.Bind("3. Hardlight Barrier", "Duration", 8f, "How long the barrier lasts.");
            utilityCooldown = cfg.Bind("3. Hardlight Barrier", "Cooldown", 12f, "Cooldown in seconds.");
            utilityBlocksProjectiles = cfg.Bind("3. Hardlight Barrier", "Blocks Projectiles", true,
                "Whether the barrier deletes enemy projectiles.");

            specialDamage = cfg.Bind("4. Arc Sentinel", "Zap Damage", 1.1f, "Damage coefficient per zap (each zap arcs to 2 extra enemies).");
            specialDuration = cfg.Bind("4. Arc Sentinel", "Duration", 25f, "How long the sentinel orb hunts enemies.");
            specialCooldown = cfg.Bind("4. Arc Sentinel", "Cooldown", 30f, "Cooldown in seconds.");
            specialFinalBlastDamage = cfg.Bind("4. Arc Sentinel", "Final Blast Damage", 6f, "Damage coefficient of the overload blast when the orb expires.");
        }
    }

    /// <summary>
    /// BepInEx loads this plugin only after the listed R2API submodules.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.skins")]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class ProtogenPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.protogen.survivor";
        public const string NAME = "ProtogenSurvivor";
        public const string VERSION = "1.0.0";

        public static ProtogenPlugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            // The logger is wired before the try block, so a failure in any later step can still
            // be reported.
            Log.Init(Logger);

            try
            {
                // Order matters here. Config must be bound before Tokens.Register, which reads the
                // entries' Value. ProtoVfx.Init runs before Projectiles.Create, which assigns
                // ProtoVfx materials and the ghost prefab to the prefabs it builds.
                ProtoConfig.Init(Config);

                ProtoAssets.Load();
                Tokens.Register();

                ProtoVfx.Init();
                Projectiles.Create();

                ProtogenSurvivorFactory.Create();

                Log.Info("Protogen survivor loaded.");
            }
            catch (System.Exception e)
            {
                // A failure at any step leaves the later steps undone. Concatenating the exception
                // writes its full ToString text, stack trace included, to the log.
                Log.Error("Failed to load the Protogen survivor: " + e);
            }
        }
    }

    internal static class Log
    {
        /// <summary>
        /// Null until Init runs. Every method below uses ?., so messages sent before Init are
        /// dropped rather than throwing.
        /// </summary>
        private static BepInEx.Logging.ManualLogSource source;

        public static void Init(BepInEx.Logging.ManualLogSource s) { source = s; }

        public static void Info(object o) { source?.LogInfo(o); }
        public static void Warning(object o) { source?.LogWarning(o); }
        public static void Error(object o) { source?.LogError(o); }
    }
}
