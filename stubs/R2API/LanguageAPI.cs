// Replaces R2API's LanguageAPI: each token goes into the game's string table.
namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            RoR2.Language.strings[key] = value;
        }
    }
}
