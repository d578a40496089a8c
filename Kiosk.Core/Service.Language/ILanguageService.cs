/*
 * Declares loading UI strings from files or the database, lookup by key, and language switching.
 */
namespace Service.Language
{
    public interface ILanguageService
    {
        void LoadFromFile(string[] paths);
        void LoadFromDB();
        string GetValue(string key);
        void ChangeLanguage(Iso639languages language);
    }
}
