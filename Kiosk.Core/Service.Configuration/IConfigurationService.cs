/*
 * Contract for loading settings from the database or a file, reading them as strings or as typed
 * values with a fallback, and saving one to the database.
 */
namespace Service.Configuration
{
    public interface IConfigurationService
    {
        void LoadFromDB();
        void LoadFromFile(string path);
        string GetValue(string name);
        T GetValue<T>(string name, T defaultValue);
        void SaveToDB(string name, string value, bool updateCache = true, bool notify = true);
    }
}
