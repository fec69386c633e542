/*
 * Registers the survivor's display strings with R2API's LanguageAPI, under keys built from a
 * shared prefix, such as PROTOGEN_NAME. Skill descriptions embed the current ProtoConfig values,
 * so Register must run after ProtoConfig.Init. The text shows the values as they were at the
 * moment Register ran; later config edits do not rewrite it.
 */
using R2API;

namespace ProtogenMod
{
    public static class Tokens
    {
        /// <summary>
        /// Every key registered below is this prefix plus a suffix, so any lookup of these strings
        /// has to use the same prefix.
        /// </summary>
        public const string Prefix = "PROTOGEN_";

        public static void Register()
        {
            // Turns a damage coefficient into a whole-number percentage: 0.6 gives "60%" and 2.5
            // gives "250%".
            string Pct(float coef) => (coef * 100f).ToString("0") + "%";

            LanguageAPI.Add(Prefix + "NAME", "Protogen");
            LanguageAPI.Add(Prefix + "SUBTITLE", "Synthetic Vanguard");

            LanguageAPI.Add(Prefix + "OUTRO_FLAVOR", "..and so it left, visor glowing with something like hope.");
            LanguageAPI.Add(Prefix + "OUTRO_FAILURE", "..and so it vanished, its last signal lost to the static.");

            LanguageAPI.Add(Prefix + "DESCRIPTION",
                "The Protogen is a cybernetic hunter that mixes close-range firepower with chaining electricity." +
                "<color=#CCD3E0>" +
                "\n\n< ! > Static Scattergun is strongest up close - stay aggressive and let the pellets land." +
                "\n\n< ! > Arc Discharge jumps between enemies, so fire it into the thickest part of a crowd." +
                "\n\n< ! > Hardlight Barrier blocks projectiles - place it between you and ranged enemies, or across a choke point." +
                "\n\n< ! > Arc Sentinel hunts on its own for a long time. Throw it early in a fight and keep shooting." +
                "</color>\n");

            LanguageAPI.Add(Prefix + "LORE",
                "Unit designation: PRT-7." +
                "\n\nOrigin: unknown. Recovered from the wreck of a colony hauler, its memory banks scrubbed except " +
                "for one directive that no technician could remove: protect the crew." +
                "\n\nIts visor shows a face it was never given. Its tail sways when it thinks no one is looking. " +
                "When the UES Safe Travels went down over Petrichor V, PRT-7 walked out of the escape pod with a " +
                "rebuilt scattergun, a reactor humming in its chest, and the patient certainty of a machine that " +
                "has decided what it is for.");

            LanguageAPI.Add(Prefix + "SKIN_DEFAULT_NAME", "Default");
            LanguageAPI.Add(Prefix + "SKIN_CRIMSON_NAME", "Crimson Protocol");

            LanguageAPI.Add(Prefix + "PRIMARY_NAME", "Static Scattergun");
            // With the default config this reads "7x60% damage".
            LanguageAPI.Add(Prefix + "PRIMARY_DESC",
                $"Fire a charged shotgun blast for <style=cIsDamage>{ProtoConfig.primaryPellets.Value}x{Pct(ProtoConfig.primaryDamage.Value)} damage</style>.");

            LanguageAPI.Add(Prefix + "SECONDARY_NAME", "Arc Discharge");
            LanguageAPI.Add(Prefix + "SECONDARY_DESC",
                "<style=cIsDamage>Stunning</style>. Release an electric shock that arcs between up to " +
                $"<style=cIsDamage>{ProtoConfig.secondaryTargets.Value}</style> enemies for <style=cIsDamage>{Pct(ProtoConfig.secondaryDamage.Value)} damage</style> each.");

            LanguageAPI.Add(Prefix + "UTILITY_NAME", "Hardlight Barrier");
            LanguageAPI.Add(Prefix + "UTILITY_DESC",
                $"Project a force field wall for <style=cIsUtility>{ProtoConfig.utilityDuration.Value:0} seconds</style> that " +
                $"<style=cIsUtility>blocks enemy projectiles</style>. Enemies passing through are <style=cIsUtility>slowed</style> and " +
                $"shocked for <style=cIsDamage>{Pct(ProtoConfig.utilityDamage.Value)} damage</style>.");

            LanguageAPI.Add(Prefix + "SPECIAL_NAME", "Arc Sentinel");
            LanguageAPI.Add(Prefix + "SPECIAL_DESC",
                "<style=cIsDamage>Shocking</style>. Throw a sentient plasma orb that hunts enemies for " +
                $"<style=cIsUtility>{ProtoConfig.specialDuration.Value:0} seconds</style>, zapping one target after another for " +
                $"<style=cIsDamage>{Pct(ProtoConfig.specialDamage.Value)} damage</style> that arcs to nearby enemies. When it expires it overloads for " +
                $"<style=cIsDamage>{Pct(ProtoConfig.specialFinalBlastDamage.Value)} damage</style>.");
        }
    }
}
