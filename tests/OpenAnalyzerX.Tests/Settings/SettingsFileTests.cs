/*
 * Tests the settings classes: Resolved* directory properties expand ${VAR} references and
 * normalize separators, SerializableDictionary round-trips as item/key/value XML, and CloneFactory
 * makes deep copies both directly and through XML. Each test gets its own temporary folder, which
 * Dispose deletes.
 */
using System.Xml.Serialization;
using ApplicationLogic.Helper;
using NordaRa.GeneralTypes;
using NordaRa.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.Settings;

public class SettingsFileTests : IDisposable
{
    /// <summary>
    /// A new folder is created for each test instance.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("oax-set-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ResolvedDirectoriesExpandVariablesAndSeparators()
    {
        // ${OAX_TEST_HOME} is expanded from the environment.
        var system = new SystemSettings { UserDir = "${OAX_TEST_HOME}/user" };
        var user = new UserSettings { OverrideInitialProjectRootDir = _dir + @"\projects\" };

        // The variable is set only while ResolvedUserDir is read, so the expansion happens when
        // the property is read.
        Environment.SetEnvironmentVariable("OAX_TEST_HOME", _dir);
        try
        {
            Assert.Equal(Path.Combine(_dir, "user"), system.ResolvedUserDir);
        }
        finally
        {
            Environment.SetEnvironmentVariable("OAX_TEST_HOME", null);
        }
        // Backslashes become the platform separator and the trailing separator is dropped.
        Assert.Equal(Path.Combine(_dir, "projects"), user.ResolvedInitialProjectRootDir);
        // A directory that was never set resolves to an empty string.
        Assert.Equal("", user.ResolvedCustomDatabaseRootDir);
    }

    [Fact]
    public void SerializableDictionaryRoundTripInItemKeyValueForm()
    {
        var session = new SessionSettings();
        session.SetStringValue("a", "x < y");
        // The second call replaces "x < y", which would otherwise need escaping in the XML.
        session.SetStringValue("a", "second");
        session.NumericValueList["n"] = 42;

        string xml = NordaRa.Common.XMLFunctions.ObjectToString(session, Type.EmptyTypes);
        Assert.Contains("<item>", xml);
        Assert.Contains("<key>", xml);
        var loaded = (SessionSettings)NordaRa.Common.XMLFunctions.StringToObject(xml, typeof(SessionSettings));

        Assert.Equal("second", loaded.GetStringValue("a", null));
        Assert.Equal(42, loaded.GetNumericValue("n", 0));
        // A missing key returns the given default.
        Assert.Equal(-1, loaded.GetNumericValue("missing", -1));

        // Project data after the 1.2 conversion: string arrays as values, and an empty dictionary.
        const string projectData =
            "<ProjectData><item><key><string>node1</string></key><value><ArrayOfString><string>b1.bak</string><string>b2.bak</string></ArrayOfString></value></item>" +
            "<item><key><string>node2</string></key><value><ArrayOfString /></value></item></ProjectData>";
        // XmlRootAttribute makes the serializer expect the root element name ProjectData.
        var serializer = new XmlSerializer(typeof(SerializableDictionary<string, string[]>), new XmlRootAttribute("ProjectData"));
        var data = (SerializableDictionary<string, string[]>)serializer.Deserialize(new StringReader(projectData));
        Assert.Equal(new[] { "b1.bak", "b2.bak" }, data["node1"]);
        // An empty ArrayOfString loads as an empty array, not null.
        Assert.Empty(data["node2"]);
        Assert.Empty((SerializableDictionary<string, string[]>)serializer.Deserialize(new StringReader("<ProjectData />")));
    }

    [Fact]
    public void CloneFactoryCopiesDeeplyAndThroughXml()
    {
        var settings = new SystemSettings();
        settings.Mcp.McpAllowedDataClasses = "ConceptDocs";

        // A deep copy: changing the clone's Mcp settings must not touch the original.
        SystemSettings clone = CloneFactory<SystemSettings>.GetClone(settings);
        clone.Mcp.McpAllowedDataClasses = "AppDocs";

        Assert.Equal("ConceptDocs", settings.Mcp.McpAllowedDataClasses);
        Assert.Equal("ConceptDocs", CloneFactory<SystemSettings>.GetCloneFromXML(CloneFactory<SystemSettings>.GetXML(settings)).Mcp.McpAllowedDataClasses);
        // A null source gives null from both GetClone and GetXML.
        Assert.Null(CloneFactory<SystemSettings>.GetClone(null));
        Assert.Null(CloneFactory<SystemSettings>.GetXML(null));
    }
}
