/*
 * Tests LanguageHandler texts: without a file, every label holds its built-in default, and a key
 * path that does not exist yields "NoKey:" plus the path. Loading a language file replaces only
 * the texts it contains, and the search for untranslated entries then reports only the defaults
 * that remain.
 */
using System.Text.RegularExpressions;
using NordaRa.Common;
using NordaRa.Handlers;
using Xunit;

namespace OpenAnalyzerX.Tests.Settings;

public class LanguageTextTests
{
    [Fact]
    public void DefaultsWithoutLanguageFile()
    {
        var texts = new LanguageHandler();

        // Every default is German with the "@" that marks an untranslated text.
        Assert.Equal("@Herstellerschlüssel", texts.AllText.Labels.T_CustomerLegacyListMasterKey);
        Assert.Equal(texts.AllText.Messages.Questions.T1_KeywordsClear, texts.GetValueByString("Messages.Questions.T1_KeywordsClear"));
        // An unknown key path returns "NoKey:" followed by the path instead of throwing.
        Assert.Equal("NoKey:Messages.Nothing.T_X", texts.GetValueByString("Messages.Nothing.T_X"));
        Assert.Equal("de", texts.DefaultLanguage);
    }

    [Fact]
    public void LanguageFileReplacesItsTextsAndKeepsDefaultsForTheRest()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("oax-lang-").FullName, "EN.xml");
        File.WriteAllText(file,
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<LanguageHandler><AllText><Labels>" +
            "<T_KeywordsClear>Clear keywords</T_KeywordsClear><T_McpPin>PIN host</T_McpPin>" +
            "</Labels></AllText></LanguageHandler>");

        // The language name " EN " is trimmed and lower-cased to "en".
        LanguageHandler texts = global::ApplicationLogic.Application.LoadLanguage(file, " EN ");

        Assert.Equal("en", texts.LoadedLanguage);
        Assert.Equal("Clear keywords", texts.GetValueByString("Labels.T_KeywordsClear"));
        Assert.Equal("PIN host", texts.AllText.Labels.T_McpPin);
        // The file gives no tooltip, so the tooltip keeps the value of a fresh handler.
        Assert.Equal(new LanguageHandler().AllText.ToolTips.T_McpPin, texts.AllText.ToolTips.T_McpPin);

        // The search for untranslated texts lists the defaults, not the texts the file gave.
        var untranslated = new SortedSet<string>();
        // Fills the set with the full paths, prefixed "LanguageHandler.AllText.", of the entries
        // whose text starts with "@".
        texts.RegexSearchAllEntries(new Regex("^@"), ref untranslated);
        Assert.Contains("LanguageHandler.AllText.Labels.T_KeywordsCopyClipboard", untranslated);
        Assert.DoesNotContain("LanguageHandler.AllText.Labels.T_KeywordsClear", untranslated);
        Assert.DoesNotContain("LanguageHandler.AllText.Labels.T_McpPin", untranslated);
    }
}
