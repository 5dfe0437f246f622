/*
 * Loads a flat key-to-text table for the game's current language from the mod's translations
 * folder and answers lookups from it. Initialize stores the mod root and reloads the table, and
 * Get falls back to the key itself when a text is absent or empty.
 */
using System.Collections.Generic;
using Mafi;
using Mafi.Localization;
using System.IO;
using System.Text.RegularExpressions;
using System;

namespace MyPowerMOD
{
  public static class ModTranslation
  {
    private static readonly Dictionary<string, string> s_translations = new Dictionary<string, string>();
    private static string s_modDir;

    public static void Initialize(string modRootDir)
    {
      s_modDir = modRootDir;
      LoadLanguage();
    }

    private static void LoadLanguage()
    {
      try
      {
        // Clearing first means each Initialize replaces the table rather than merging into it.
        s_translations.Clear();
        string langCode = GetCurrentLanguageCode();
        string filePath = Path.Combine(s_modDir, "translations", langCode + ".json");
        // For example, "de-DE" looks for translations/de.json and then en.json; if neither file
        // exists, the table stays empty.
        if (!File.Exists(filePath))
          filePath = Path.Combine(s_modDir, "translations", "en.json");
        if (File.Exists(filePath))
        {
          Dictionary<string, string> parsed = ParseJson(File.ReadAllText(filePath));
          foreach (KeyValuePair<string, string> kvp in parsed)
            s_translations[kvp.Key] = kvp.Value;
        }
      }
      catch (Exception ex)
      {
        Log.Warning("[MyPowerMOD] Failed to load translations: " + ex.Message);
      }
    }

    private static string GetCurrentLanguageCode()
    {
      try
      {
        string cultureInfoId = LocalizationManager.CurrentLangInfo.CultureInfoId;
        // Takes the first two letters, so "pt-BR" becomes "pt"; an id shorter than two letters, or
        // any exception, gives "en".
        return cultureInfoId.Length >= 2 ? cultureInfoId.Substring(0, 2) : "en";
      }
      catch { return "en"; }
    }

    public static string Get(string key)
    {
      if (s_translations != null && s_translations.TryGetValue(key, out string result))
        if (!string.IsNullOrEmpty(result)) return result;
      return key;
    }

    private static Dictionary<string, string> ParseJson(string json)
    {
      Dictionary<string, string> keyValues = new Dictionary<string, string>();
      // Matches every quoted key followed by a colon and a quoted string value. Nesting is
      // ignored, non-string values are skipped, and a later duplicate key wins.
      Regex regex = new Regex("\"((?:[^\"\\\\]|\\\\.)*)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
      foreach (Match match in regex.Matches(json))
      {
        string key = Unescape(match.Groups[1].Value);
        string value = Unescape(match.Groups[2].Value);
        keyValues[key] = value;
      }
      return keyValues;
    }

    private static string Unescape(string s)
    {
      // Only \", \\, \n and \t are decoded and any other escape is left as written; for example,
      // a\"b becomes a"b.
      return Regex.Replace(s, "\\\\([\"\\\\nt])", m =>
        m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
    }
  }
}
