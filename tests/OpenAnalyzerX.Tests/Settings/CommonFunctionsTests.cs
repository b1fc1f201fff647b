/*
 * Tests the formatting helpers in StringFunctions (sizes, durations, engineering prefixes,
 * phonetic codes), string encryption, and XMLFunctions serialization and XPath lookups. The
 * formatting tests set the current culture to de-DE, so decimals use a comma, and Dispose restores
 * the culture captured when the instance was created.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.XPath;
using NordaRa.Common;
using Xunit;

namespace OpenAnalyzerX.Tests.Settings;

public class CommonFunctionsTests : IDisposable
{
    /// <summary>
    /// Captured per test instance, since each test may change the process culture.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    public void Dispose() => CultureInfo.CurrentCulture = _culture;

    [Theory]
    [InlineData(1023L, "1023 B")]
    [InlineData(1536L, "1,5 KB")]
    [InlineData(5L * 1024 * 1024 * 1024, "5 GB")]
    public void FileSizeNotation(long bytes, string expected)
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // 1023 stays in bytes; 1536 / 1024 = 1.5 gives "1,5 KB"; 5 × 1024³ gives "5 GB".
        Assert.Equal(expected, StringFunctions.FileSizeNotation(bytes));
    }

    [Theory]
    [InlineData(12.345, "##0.00", "12,35 s")]
    [InlineData(90, "", "1,5 min")]
    [InlineData(5400, "##0.00", "1,50 h")]
    public void DurationNotation(double seconds, string format, string expected)
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // 90 s is 1.5 minutes, and 5400 s / 3600 = 1.5 hours, formatted "1,50" with the format
        // "##0.00".
        Assert.Equal(expected, StringFunctions.DurationNotation(seconds, format));
    }

    [Theory]
    [InlineData(999, "###,###,##0", "999")]
    [InlineData(12345, "0.0", "12,3 k")]
    [InlineData(-2500000, "0.##", "-2,5 M")]
    public void EngineeringNotation(double value, string format, string expected)
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // 999 needs no prefix; 12345 becomes 12.345 k, shown with "0.0" as "12,3 k"; -2500000
        // becomes "-2,5 M".
        Assert.Equal(expected, StringFunctions.ToEngineeringNotation(value, format));
    }

    [Theory]
    [InlineData("Meier", "67")]
    [InlineData("Müller-Lüdenscheidt", "65752682")]
    [InlineData("Wikipedia", "3412")]
    [InlineData("Christoph", "47823")]
    [InlineData(null, "")]
    public void KoelnerPhonetic(string text, string expected)
    {
        // Expects Cologne phonetics digit codes for each name, and an empty string for null.
        Assert.Equal(expected, StringFunctions.KoelnerPhonetic(text));
    }

    [Fact]
    public void EncryptDecryptRoundTrip()
    {
        const string source = "Public Sub Run()\r\n  ' Ümlaut €\r\nEnd Sub";
        string encrypted = StringFunctions.EncryptString(source, "key-1");

        // Two encryptions of the same text with the same key differ, yet both decrypt back to it.
        Assert.NotEqual(source, encrypted);
        Assert.NotEqual(encrypted, StringFunctions.EncryptString(source, "key-1"));
        Assert.Equal(source, StringFunctions.DecryptString(encrypted, "key-1"));
        Assert.Equal("", StringFunctions.DecryptString("", "key-1"));
        // ThrowsAny accepts any CryptographicException subtype raised by decrypting with the wrong
        // key.
        Assert.ThrowsAny<CryptographicException>(() => StringFunctions.DecryptString(encrypted, "other"));
    }

    [Fact]
    public void XmlFunctionsRoundTripAndXPath()
    {
        var session = new NordaRa.Settings.SessionSettings { OpenAndSaveContainerInitialDirectory = "line1\nline2" };
        string xml = XMLFunctions.ObjectToString(session, Type.EmptyTypes);

        var back = (NordaRa.Settings.SessionSettings)XMLFunctions.StringToObject(xml, typeof(NordaRa.Settings.SessionSettings), Type.EmptyTypes);
        // The newline inside the value survives the XML round trip.
        Assert.Equal("line1\nline2", back.OpenAndSaveContainerInitialDirectory);
        Assert.Null(XMLFunctions.StringToObject("", typeof(NordaRa.Settings.SessionSettings)));

        XPathNavigator nav = new XPathDocument(new StringReader("<a><b>1</b><b>2</b></a>")).CreateNavigator();
        // With two matching b nodes, the first value "1" is returned; a path with no match gives
        // the default.
        Assert.Equal("1", XMLFunctions.GetXmlValue(nav, "/a/b", "none"));
        Assert.Equal("none", XMLFunctions.GetXmlValue(nav, "/a/c", "none"));
        Assert.True(XMLFunctions.XmlNodeExist(nav, "/a/b"));
        Assert.False(XMLFunctions.XmlNodeExist(nav, "/a/c"));
    }
}
