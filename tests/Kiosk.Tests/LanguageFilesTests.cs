/*
 * Checks that every language key the kiosk UI reads has a value in each language file. Keys are
 * gathered from the UI's C# sources with regular expressions, plus the names of
 * CardReadErrorTypes. Each Language.*.xml is then loaded alone into its own temporary SQLite store
 * and checked for blank keys and for placeholders that match how string.Format uses them. The
 * language files must be exactly en, es and fr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DataModel.Repositories;
using Service.Device;
using Service.Language;
using Xunit;

namespace Kiosk.Tests
{
    public class LanguageFilesTests : IDisposable
    {
        private readonly string folder;

        public LanguageFilesTests()
        {
            // Each test instance gets its own folder for the per-language databases, removed in
            // Dispose.
            folder = Path.Combine(Path.GetTempPath(), "languages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep database files open, so the pools are cleared
            // before the folder is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        // The folder holding Kiosk.sln above the given path (the build output may lie outside the tree: --artifacts-path).
        private static string FindRoot(string path)
        {
            // Walks up one parent at a time; returns null once the file system root is passed with
            // no Kiosk.sln found.
            while (path != null && !File.Exists(Path.Combine(path, "Kiosk.sln")))
            {
                path = Path.GetDirectoryName(path);
            }
            return path;
        }

        /// <summary>
        /// The caller-info attribute fills in this source file's path, a second way to find the
        /// tree when the base directory is not inside it.
        /// </summary>
        private static string ThisFile([CallerFilePath] string path = "") => path;

        [Fact]
        public void EveryKeyTheUiReadsIsInEveryLanguageFile()
        {
            // If neither search finds Kiosk.sln, Path.Combine receives null and throws.
            string src = Path.Combine(FindRoot(AppContext.BaseDirectory) ?? FindRoot(ThisFile()), "Ui.Kiosk");

            // Keys as the UI reads them: literals, LanguageKeys members, and the keys a theme resource falls back to.
            var keys = new HashSet<string>();
            var formatArguments = new Dictionary<string, bool>();
            foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
            {
                string code = File.ReadAllText(file);
                // A call like GetValue("Welcome") yields the key Welcome; the next pattern takes
                // the member name from GetValue(LanguageKeys.X.ToString()); the third takes the
                // fallback literal after Resources["X"]?.ToString() :.
                keys.UnionWith(Regex.Matches(code, @"GetValue\(""(\w+)""\)").Select(m => m.Groups[1].Value));
                keys.UnionWith(Regex.Matches(code, @"GetValue\(LanguageKeys\.(\w+)\.ToString\(\)\)").Select(m => m.Groups[1].Value));
                keys.UnionWith(Regex.Matches(code, @"Resources\[""\w+""\]\??\.ToString\(\)\s*:\s*""(\w+)""").Select(m => m.Groups[1].Value));
                // string.Format(languageService.GetValue("KEY")) with no argument vs with arguments
                foreach (Match m in Regex.Matches(code, @"string\.Format\(\s*(?:this\.)?languageService\.GetValue\(""(\w+)""\)\s*([,)])"))
                {
                    bool hasArguments = m.Groups[2].Value == ",";
                    // A key counts as taking arguments only if every call site passes them: one
                    // site with "," and another with ")" give true, then true && false = false.
                    formatArguments[m.Groups[1].Value] = formatArguments.TryGetValue(m.Groups[1].Value, out bool before) ? before && hasArguments : hasArguments;
                }
            }
            // The lower bound guards against the patterns silently matching nothing when the UI
            // code changes shape.
            Assert.True(keys.Count >= 244, $"only {keys.Count} keys found in {src}");
            // The card read errors are shown through GetValue(e.ToString()).
            keys.UnionWith(Enum.GetNames(typeof(CardReadErrorTypes)));

            // One file per language of the switch (En, Fr, Es), each loaded alone so that no fallback hides a missing key.
            string[] files = Directory.GetFiles(Path.Combine(src, "Languages"), "Language.*.xml");
            var languages = new List<string>();
            foreach (string file in files)
            {
                // For a name like Language.fr_FR.xml the code is "fr_FR", and the part before "_"
                // is parsed, case-sensitively, as the language.
                string code = Path.GetFileNameWithoutExtension(file).Substring("Language.".Length);
                var language = Enum.Parse<Iso639languages>(code.Split('_')[0]);
                languages.Add(language.ToString());

                // Each language uses its own database, so keys loaded for one language cannot fill
                // gaps in another.
                var repository = new EquipmentRepositorySqlite($"Data Source={Path.Combine(folder, code + ".sqlite")}");
                var languageService = new LanguageService(Iso639languages.en_US, repository);
                languageService.LoadFromFile(new[] { file });
                languageService.LoadFromDB();
                languageService.ChangeLanguage(language);

                // A key whose value is null, empty or whitespace counts as missing; the message
                // lists the missing keys in sorted order.
                var missing = keys.Where(key => string.IsNullOrWhiteSpace(languageService.GetValue(key))).OrderBy(key => key).ToList();
                Assert.True(missing.Count == 0, $"{code} lacks {missing.Count} keys: {string.Join(", ", missing)}");
                foreach (var format in formatArguments)
                {
                    string text = languageService.GetValue(format.Key);
                    if (format.Value)
                    {
                        Assert.True(text.Contains("{0}"), $"{code} {format.Key} shows none of its arguments: {text}");
                        // Formatting with three arguments throws a FormatException for malformed
                        // braces or any placeholder index above 2.
                        string.Format(text, "a", "b", "c");
                    }
                    else
                    {
                        // With no arguments, any "{" in the text would be malformed or would show
                        // literally, so none is allowed.
                        Assert.False(text.Contains("{"), $"{code} {format.Key} is formatted with no argument: {text}");
                    }
                }
            }
            // Sorting makes the check independent of the order in which GetFiles returns the
            // files.
            Assert.Equal(new[] { "en", "es", "fr" }, languages.OrderBy(x => x));
        }
    }
}
