// Stand-in for I2 Localization's ScriptLocalization: a term's text in the current language (null for an unknown term).
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }
    }
}
