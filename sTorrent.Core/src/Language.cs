using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace sTorrent.Core
{
    /// <summary>A language offered in Settings.</summary>
    public sealed record LanguageInfo(string Code, string Name);

    /// <summary>
    /// Interface strings. The code is written with Russian text, and each shown
    /// string goes through `Translation.Translate("…")`, so another language is a
    /// JSON file, not a recompile: the loaded file maps that text to the
    /// chosen language.
    /// </summary>
    public static class Translation
    {
        /// <summary>The language the code is written in.</summary>
        public const string SourceLanguage = "ru";

        /// <summary>Folders searched for translation files. A folder may not
        /// exist.</summary>
        public static System.Collections.Generic.IEnumerable<string> Folders =>
            [
                // Next to the program.
                Path.Combine(AppContext.BaseDirectory, "lang"),
                // In the user's data folder.
                Path.Combine(AppPaths.DataDirectory, "lang"),
            ];

        /// <summary>
        /// Replaced as a whole by Load and Use, never changed in place. Empty until one of them
        /// runs, so every text comes out untranslated.
        /// </summary>
        private static Dictionary<string, string> _strings = new();

        /// <summary>The language actually in use: the source language unless a
        /// translation file was loaded.</summary>
        public static string Language { get; private set; } = SourceLanguage;

        /// <summary>The translation of a source-language text. Returns the
        /// text unchanged when there is no translation or it is empty, so the
        /// program never shows an empty string in its place.</summary>
        public static string Translate(string text) =>
            _strings.TryGetValue(text, out string? translated) && translated.Length > 0
                ? translated : text;

        /// <summary>Translates a format string and fills in the arguments
        /// using the current culture.</summary>
        public static string Format(string format, params object[] args) =>
            string.Format(CultureInfo.CurrentCulture, Translate(format), args);

        /// <summary>All languages, Russian included, for the menu.</summary>
        public static IReadOnlyList<LanguageInfo> Available()
        {
            // Code is the file name, so one language that two places ship is one
            // menu entry, not two.
            var seen = new Dictionary<string, LanguageInfo>(StringComparer.OrdinalIgnoreCase)
            {
                [SourceLanguage] = new(SourceLanguage, "Русский"),
            };

            // Missing folders are skipped here, since enumerating a nonexistent folder throws.
            foreach (var folder in Folders.Where(Directory.Exists))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*.json"))
                {
                    // The code is the file name, e.g. "en.json" gives "en". A later folder
                    // overwrites the entry, so the user's copy names the language.
                    string code = Path.GetFileNameWithoutExtension(file);
                    // A file that cannot be read is left out of the menu.
                    if (TryRead(file, out string name, out _))
                        seen[code] = new LanguageInfo(code, name);
                }
            }

            // Russian first, the rest by their own names.
            return [.. seen.Values.OrderBy(l => l.Code == SourceLanguage ? "" : l.Name,
                StringComparer.CurrentCultureIgnoreCase)];
        }

        /// <summary>Language to use: the setting if it is chosen, else Russian for
        /// a Russian-speaking system, else English if available.</summary>
        public static string Resolve(string setting)
        {
            // An explicit setting is returned even if no file exists for it; Load then falls back
            // to the source language.
            if (!string.IsNullOrWhiteSpace(setting))
                return setting;

            string system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Belarusian, Ukrainian and Kazakh systems also get the source language.
            if (system is SourceLanguage or "be" or "uk" or "kk")
                return SourceLanguage;

            // Scans the folders again; English is chosen only if a readable en.json exists.
            return Available().Any(l => l.Code == "en") ? "en" : SourceLanguage;
        }

        /// <summary>Loads a language by code. Russian needs no file: nothing is
        /// translated, strings come out exactly as they were written.</summary>
        public static void Load(string language)
        {
            // Ordinal keys: a source text matches only if it is identical, case and punctuation
            // included.
            var loaded = new Dictionary<string, string>(StringComparer.Ordinal);

            // Comparison ignores case, so "RU" also loads nothing.
            if (!string.Equals(language, SourceLanguage, StringComparison.OrdinalIgnoreCase))
            {
                // Folders in order: strings from a later folder override those
                // from an earlier one.
                foreach (string folder in Folders)
                {
                    // Each folder is tried, e.g. "en" looks for lang/en.json in both.
                    string file = Path.Combine(folder, language + ".json");
                    if (File.Exists(file) && TryRead(file, out _, out Dictionary<string, string>? strings))
                        foreach ((string key, string value) in strings)
                            loaded[key] = value;
                }
            }

            // The dictionary is filled completely before this swap, so Translate never sees a
            // half-loaded set.
            _strings = loaded;
            // If no file gave any strings (missing, unreadable or empty), Language reports the
            // source language rather than the requested code.
            Language = loaded.Count > 0 ? language : SourceLanguage;
        }

        /// <summary>Sets translations already read, without reading the
        /// file again.</summary>
        public static void Use(string language, IReadOnlyDictionary<string, string> strings)
        {
            // Copied with an ordinal comparer, so later changes to the caller's dictionary have no
            // effect.
            _strings = strings.ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal);
            // Unlike Load, the code is taken as given even when the strings are empty.
            Language = language;
        }

        /// <summary>Reads the language name and strings of one file. Comments
        /// and trailing commas are accepted; a file that cannot be read is
        /// reported and skipped.</summary>
        public static bool TryRead(string file, out string name, out Dictionary<string, string> strings)
        {
            name = Path.GetFileNameWithoutExtension(file);
            strings = new Dictionary<string, string>();

            try
            {
                using FileStream stream = File.OpenRead(file);
                // A file containing only null deserializes to null and is rejected.
                var parsed = JsonSerializer.Deserialize<LanguageFile>(stream, ReadOptions);
                if (parsed is null)
                    return false;

                // The name inside the file is preferred over the file name.
                if (!string.IsNullOrWhiteSpace(parsed.Language))
                    name = parsed.Language;

                // A file without "strings" still counts as read and appears in the menu.
                strings = parsed.Strings ?? new Dictionary<string, string>();
                return true;
            }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                // Other exception types are not caught here and reach the caller.
                Log.Warning("Файл перевода " + file + " не прочитан: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Case-insensitive names, so "Language" and "language" both match.
        /// </summary>
        private static readonly JsonSerializerOptions ReadOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Expected shape: { "language": "English", "strings": { "source text": "translation" } }.
        /// </summary>
        private sealed class LanguageFile
        {
            public string? Language { get; set; }
            public Dictionary<string, string>? Strings { get; set; }
        }
    }
}
