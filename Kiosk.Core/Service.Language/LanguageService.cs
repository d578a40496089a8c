/*
 * Keeps UI strings in two in-memory tables, each mapping a lower-cased language code to
 * key-to-text pairs: one parsed from XML files and one read from the repository. LoadFromFile also
 * copies file entries the repository lacks into it, so running it before LoadFromDB lets the DB
 * table include them. GetValue tries the current language and then the default one, and for each
 * it checks the DB table before the file table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DataModel.Repositories;
using NLog;

namespace Service.Language
{
    // The strings of the UI, by language code (lower case, e.g. en_us) and key. Strings edited in the DB win over the files.
    public class LanguageService : ILanguageService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Iso639languages defaultLanguage;
        private readonly IEquipmentRepository repository;
        /// <summary>
        /// Replaced as a whole by LoadFromFile; LoadFromDB replaces dbStrings the same way, so
        /// readers never see a half-built table.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fileStrings = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> dbStrings = new Dictionary<string, Dictionary<string, string>>();
        private Iso639languages currentLanguage;

        public LanguageService(Iso639languages defaultLanguage, IEquipmentRepository repository)
        {
            this.defaultLanguage = defaultLanguage;
            this.repository = repository;
            currentLanguage = defaultLanguage;
        }

        // Reads Language.<code>.xml files: <Language code="en_US"><Entry key="CANCEL">Cancel</Entry>...</Language>.
        // The (code, key) pairs the DB does not have yet are added to it, so the admin editor can change them.
        public void LoadFromFile(string[] paths)
        {
            var strings = new Dictionary<string, Dictionary<string, string>>();
            foreach (string path in paths)
            {
                XElement root = XDocument.Load(path).Root;
                // The code attribute wins; without one the code is taken from the file name after
                // "Language.", so Language.fr_FR.xml gives fr_FR and then fr_fr. A file name
                // shorter than that prefix makes Substring throw.
                string code = ((string)root.Attribute("code") ?? Path.GetFileNameWithoutExtension(path).Substring("Language.".Length)).ToLowerInvariant();
                // ToDictionary throws on a repeated or missing key attribute, so each Entry key
                // must be unique within a file. A later file with the same code replaces the
                // earlier one.
                strings[code] = root.Elements("Entry").ToDictionary(x => (string)x.Attribute("key"), x => x.Value);
                logger.Info($"{strings[code].Count} strings of {code} loaded from {path}");
            }
            // Assigned only after every file has parsed, so an exception in the loop leaves the
            // previous file table in place.
            fileStrings = strings;

            // Rows the repository already holds are never overwritten, whatever their current
            // value.
            var known = new HashSet<(string, string)>(repository.GetAllLanguages().Select(x => (x.Code, x.Key)));
            List<DataModel.Language> missing = strings
                .SelectMany(language => language.Value.Select(entry => new DataModel.Language { Code = language.Key, Key = entry.Key, Value = entry.Value }))
                .Where(x => !known.Contains((x.Code, x.Key)))
                .ToList();
            if (missing.Count > 0)
            {
                repository.AddLanguages(missing);
            }
        }

        public void LoadFromDB()
        {
            // Codes are lower-cased, so rows for en_US and en_us merge. A key repeated within one
            // code keeps the value of its last row in repository order.
            dbStrings = repository.GetAllLanguages()
                .GroupBy(x => x.Code.ToLowerInvariant())
                .ToDictionary(x => x.Key, x => x.GroupBy(y => y.Key).ToDictionary(y => y.Key, y => y.Last().Value));
        }

        public void ChangeLanguage(Iso639languages language)
        {
            logger.Info($"Language changed to {language}");
            currentLanguage = language;
        }

        public string GetValue(string key)
        {
            // Example: if the current language is fr_FR and it lacks a key, the default language's
            // text is returned. The result is null when neither language has the key.
            return Find(Resolve(currentLanguage), key) ?? Find(Resolve(defaultLanguage), key);
        }

        private string Find(string code, string key)
        {
            // Within one code the DB table is checked first, so an edited value overrides the file
            // text.
            if (dbStrings.TryGetValue(code, out var strings) && strings.TryGetValue(key, out string value))
            {
                return value;
            }
            if (fileStrings.TryGetValue(code, out strings) && strings.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        // en_US -> en_us; a neutral code (en) or a missing regional one reaches a loaded language of the same prefix (the default first).
        private string Resolve(Iso639languages language)
        {
            string code = language.ToString().ToLowerInvariant();
            // The code list is rebuilt from both tables on every lookup, so it follows the latest
            // load.
            List<string> codes = fileStrings.Keys.Union(dbStrings.Keys).ToList();
            if (codes.Contains(code))
            {
                return code;
            }
            string prefix = code.Split('_')[0];
            string defaultCode = defaultLanguage.ToString().ToLowerInvariant();
            // Example: with default en_US and loaded codes en_gb and en_us, asking for en gives
            // en_us, because false (the default) sorts before true. Asking for es when no es_*
            // code is loaded returns es, which Find then misses.
            return codes.Where(x => x.Split('_')[0] == prefix).OrderBy(x => x != defaultCode).ThenBy(x => x).FirstOrDefault() ?? code;
        }
    }
}
