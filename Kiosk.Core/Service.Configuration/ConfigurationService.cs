/*
 * Keeps two in-memory caches of name/value settings. LoadFromDB fills one from the repository, and
 * LoadFromFile fills the other from Setting elements in an XML file. GetValue reads them in that
 * order, and GetValue<T> converts its string into a typed value with a fallback. SaveToDB writes
 * through to the repository and to the database cache.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using DataModel.Repositories;
using NLog;
using Service.Configuration.Enums;

namespace Service.Configuration
{
    // Settings come from the Settings table (values saved on the kiosk, they win) and from Configuration.xml (the defaults).
    public class ConfigurationService : IConfigurationService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly string defaultName;
        private readonly IEquipmentRepository repository;
        private readonly ConcurrentDictionary<string, string> dbSettings = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> fileSettings = new ConcurrentDictionary<string, string>();

        public ConfigurationService(string defaultName, IEquipmentRepository repository)
        {
            this.defaultName = defaultName;
            this.repository = repository;
        }

        public void LoadFromDB()
        {
            foreach (var setting in repository.GetSettings())
            {
                // Keys are overwritten and never removed, so a setting deleted from the database
                // stays cached in this instance; a repeated key keeps its last value.
                dbSettings[setting.Key] = setting.Value;
            }
            logger.Info($"{dbSettings.Count} settings loaded from the database");
        }

        public void LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                logger.Warn($"Configuration file {path} not found");
                return;
            }
            foreach (XElement setting in XDocument.Load(path).Root.Elements("Setting"))
            {
                // A missing value attribute becomes "", which GetValue<T> treats as unset. A
                // missing name attribute gives a null key, which the dictionary rejects with
                // ArgumentNullException.
                fileSettings[(string)setting.Attribute("name")] = (string)setting.Attribute("value") ?? "";
            }
            logger.Info($"{fileSettings.Count} settings loaded from {path}");
        }

        public string GetValue(string name)
        {
            // Example: with X = "5" in the database cache and X = "3" in the file cache,
            // GetValue("X") returns "5". A name found in neither cache returns null.
            if (dbSettings.TryGetValue(name, out string value) || fileSettings.TryGetValue(name, out value))
            {
                return value;
            }
            if (name == SettingNames.NAME)
            {
                // The kiosk gets its default name once and keeps it.
                SaveToDB(SettingNames.NAME, defaultName);
                // SaveToDB has also put the name into the database cache, so this branch runs only
                // on the first lookup of NAME without a stored value.
                return defaultName;
            }
            return null;
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            string value = GetValue(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type.IsEnum)
                {
                    // Enum names match case-insensitively, so "english" gives
                    // defaultLanguages.English, and numeric text is accepted too. An unknown name
                    // returns the default without logging.
                    return Enum.TryParse(type, value.Trim(), true, out object result) ? (T)result : defaultValue;
                }
                // The invariant culture reads "0.50" the same under any locale. For int?, the
                // target is int, so "7" gives 7, while "abc" throws FormatException and the filter
                // below turns that into the default.
                return (T)Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                logger.Warn($"Setting {name} = '{value}' is not a {type.Name}, using {defaultValue}");
                return defaultValue;
            }
        }

        public void SaveToDB(string name, string value, bool updateCache = true, bool notify = true)
        {
            // The repository is written first, and if it throws the cache stays unchanged. With
            // updateCache false, GetValue keeps returning the old cached value until LoadFromDB
            // runs again.
            repository.UpsertSetting(name, value);
            if (updateCache)
            {
                dbSettings[name] = value;
            }
            logger.Info($"Setting {name} saved");
        }
    }
}
