using System.Xml.Serialization;
using ApplicationLogic.Helper;
using NordaRa.GeneralTypes;
using NordaRa.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.Settings;

public class SettingsFileTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oax-set-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private T SaveAndLoad<T>(T settings, string fileName)
    {
        string path = Path.Combine(_dir, fileName);
        var serializer = new XmlSerializer(typeof(T));
        using (var writer = new StreamWriter(path, false, System.Text.Encoding.UTF8))
            serializer.Serialize(writer, settings);
        using (var reader = new StreamReader(path, System.Text.Encoding.UTF8))
            return (T)serializer.Deserialize(reader);
    }

    [Fact]
    public void SystemSettingsSavedAndLoaded()
    {
        var settings = new SystemSettings { UserDir = "${OAX_TEST_HOME}/user", EnableWebfeatures = false };
        settings.Mcp.EnableMcpServer = true;
        settings.Mcp.McpMaxSessions = 7;

        SystemSettings loaded = SaveAndLoad(settings, "SystemConfig.xml");

        Assert.False(loaded.EnableWebfeatures);
        Assert.True(loaded.Mcp.EnableMcpServer);
        Assert.Equal(7, loaded.Mcp.McpMaxSessions);
        Environment.SetEnvironmentVariable("OAX_TEST_HOME", _dir);
        try
        {
            Assert.Equal(Path.Combine(_dir, "user"), loaded.ResolvedUserDir);
        }
        finally
        {
            Environment.SetEnvironmentVariable("OAX_TEST_HOME", null);
        }

        // An empty configuration reads as all defaults, the MCP server off.
        var empty = (SystemSettings)new XmlSerializer(typeof(SystemSettings)).Deserialize(new StringReader("<SystemSettings/>"));
        Assert.False(empty.Mcp.EnableMcpServer);
        Assert.Equal("DE", empty.DefaultLanguageFile);
    }

    [Fact]
    public void UserSettingsSavedAndLoaded()
    {
        var settings = new UserSettings
        {
            LanguageFile = "EN",
            EnableSystemSettingsOverride = true,
            OverrideInitialProjectRootDir = _dir + @"\projects\",
            TableSearchMaxDataRows = 5000,
            SaveProxyCredentials = true,
        };

        UserSettings loaded = SaveAndLoad(settings, "UserConfig_v1_5.xml");

        Assert.Equal("EN", loaded.LanguageFile);
        Assert.True(loaded.EnableSystemSettingsOverride);
        Assert.Equal(5000, loaded.TableSearchMaxDataRows);
        Assert.True(loaded.SaveProxyCredentials);
        Assert.Equal(Path.Combine(_dir, "projects"), loaded.ResolvedInitialProjectRootDir);
        Assert.Equal("", loaded.ResolvedCustomDatabaseRootDir);
    }

    [Fact]
    public void SerializableDictionaryRoundTripInItemKeyValueForm()
    {
        var session = new SessionSettings();
        session.SetStringValue("a", "x < y");
        session.SetStringValue("a", "second");
        session.NumericValueList["n"] = 42;

        string xml = NordaRa.Common.XMLFunctions.ObjectToString(session, Type.EmptyTypes);
        Assert.Contains("<item>", xml);
        Assert.Contains("<key>", xml);
        var loaded = (SessionSettings)NordaRa.Common.XMLFunctions.StringToObject(xml, typeof(SessionSettings));

        Assert.Equal("second", loaded.GetStringValue("a", null));
        Assert.Equal(42, loaded.GetNumericValue("n", 0));
        Assert.Equal(-1, loaded.GetNumericValue("missing", -1));

        // Project data after the 1.2 conversion: string arrays as values, and an empty dictionary.
        const string projectData =
            "<ProjectData><item><key><string>node1</string></key><value><ArrayOfString><string>b1.bak</string><string>b2.bak</string></ArrayOfString></value></item>" +
            "<item><key><string>node2</string></key><value><ArrayOfString /></value></item></ProjectData>";
        var serializer = new XmlSerializer(typeof(SerializableDictionary<string, string[]>), new XmlRootAttribute("ProjectData"));
        var data = (SerializableDictionary<string, string[]>)serializer.Deserialize(new StringReader(projectData));
        Assert.Equal(new[] { "b1.bak", "b2.bak" }, data["node1"]);
        Assert.Empty(data["node2"]);
        Assert.Empty((SerializableDictionary<string, string[]>)serializer.Deserialize(new StringReader("<ProjectData />")));
    }

    [Fact]
    public void CloneFactoryCopiesDeeplyAndThroughXml()
    {
        var settings = new SystemSettings();
        settings.Mcp.McpAllowedDataClasses = "ConceptDocs";

        SystemSettings clone = CloneFactory<SystemSettings>.GetClone(settings);
        clone.Mcp.McpAllowedDataClasses = "AppDocs";

        Assert.Equal("ConceptDocs", settings.Mcp.McpAllowedDataClasses);
        Assert.Equal("ConceptDocs", CloneFactory<SystemSettings>.GetCloneFromXML(CloneFactory<SystemSettings>.GetXML(settings)).Mcp.McpAllowedDataClasses);
        Assert.Null(CloneFactory<SystemSettings>.GetClone(null));
        Assert.Null(CloneFactory<SystemSettings>.GetXML(null));
    }
}
