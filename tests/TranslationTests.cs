/*
 * Checks how ModTranslation picks its texts. It reads the file named by the language part of the
 * game's culture id and falls back to English when no file matches. A missing key or an empty text
 * gives the key back, and JSON escapes are undone.
 */
using System.IO;
using Mafi.Localization;
using Xunit;

namespace MyPowerMOD.Tests
{
  public class TranslationTests
  {
    private static string ModWithTranslations()
    {
      string dir = Game.TempDir();
      Directory.CreateDirectory(Path.Combine(dir, "translations"));
      File.WriteAllText(Path.Combine(dir, "translations", "en.json"),
        "{ \"Name\": \"Generator\", \"Empty\": \"\", \"Quoted\": \"a \\\"b\\\"\\n\\tc\\\\d\" }");
      File.WriteAllText(Path.Combine(dir, "translations", "zh.json"), "{ \"Name\": \"发电机\" }");
      return dir;
    }

    [Theory]
    [InlineData("zh-CN", "发电机")]
    [InlineData("fr-FR", "Generator")]
    [InlineData("x", "Generator")]
    public void ReadsTheGameLanguageElseEnglish(string cultureInfoId, string expected)
    {
      // The culture is set before Initialize, so the file choice sees it. zh-CN finds zh.json,
      // while fr-FR and x find no file of their own and get English.
      LocalizationManager.CurrentLangInfo = new LangInfo { CultureInfoId = cultureInfoId };
      ModTranslation.Initialize(ModWithTranslations());
      Assert.Equal(expected, ModTranslation.Get("Name"));
    }

    [Fact]
    public void MissingKeyOrEmptyTextGivesTheKeyAndEscapesAreUndone()
    {
      LocalizationManager.CurrentLangInfo = new LangInfo { CultureInfoId = "en" };
      ModTranslation.Initialize(ModWithTranslations());
      Assert.Equal("Missing", ModTranslation.Get("Missing"));
      Assert.Equal("Empty", ModTranslation.Get("Empty"));
      Assert.Equal("a \"b\"\n\tc\\d", ModTranslation.Get("Quoted"));
    }

    [Fact]
    public void NoFileGivesTheKeys()
    {
      LocalizationManager.CurrentLangInfo = new LangInfo { CultureInfoId = "en" };
      ModTranslation.Initialize(ModWithTranslations());
      // Initializing again with a folder that has no translations replaces the texts loaded just
      // before, so the keys come back.
      ModTranslation.Initialize(Game.TempDir());
      Assert.Equal("Name", ModTranslation.Get("Name"));
    }
  }
}
