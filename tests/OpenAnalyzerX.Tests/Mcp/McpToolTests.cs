/*
 * Tests the MCP tool server end to end: each test builds an McpTestBench from an
 * allowed-data-class string, connects a client and calls tools by name, reading back an error flag
 * and the JSON text. Most tools answer only after the session is paired with the bench's PIN, and
 * tools that change the project first ask a question that the bench answers from its Answer field
 * and records in Questions. The private helpers build argument dictionaries, add nodes, find node
 * ids in the tree JSON, and set up an executed import app. The last test reads app and concept
 * docs through the static loaders.
 */
using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;
using Framework.Handlers;
using NordaRa.Settings;
using OAXMcpTools;
using OpenAnalyzerX.Tests.ApplicationLogic;
using Xunit;

namespace OpenAnalyzerX.Tests.Mcp;

public class McpToolTests
{
    /// <summary>
    /// Builds a tool argument dictionary from name/value pairs; ToDictionary throws
    /// ArgumentException if a name appears twice.
    /// </summary>
    private static Dictionary<string, object> Args(params (string Name, object Value)[] values) =>
        values.ToDictionary(value => value.Name, value => value.Value);

    /// <summary>
    /// Adds a group directly under the root and returns its handler, so a test can check
    /// DisplayName after a tool call without going back through the client.
    /// </summary>
    private static GroupNodeHandler AddGroup(McpTestBench bench, string name)
    {
        var group = new GroupNodeHandler(bench.Project) { DisplayName = name };
        bench.Project.RootNode.AddChild(group);
        return group;
    }

    /// <summary>
    /// Looks only at the direct children of the tree root in the oax_get_project_tree JSON and
    /// returns the id of the first child with that name; nested nodes are not found.
    /// </summary>
    private static string IdOf(string treeJson, string name)
    {
        using var document = JsonDocument.Parse(treeJson);
        foreach (JsonElement child in document.RootElement.GetProperty("tree").GetProperty("children").EnumerateArray())
        {
            if (child.TryGetProperty("name", out JsonElement found) && found.GetString() == name)
            {
                return child.GetProperty("id").GetString();
            }
        }
        // Fails the test with the whole tree JSON in the message, so a missing node shows what the
        // tool did return.
        throw new Xunit.Sdk.XunitException($"No node '{name}' in {treeJson}");
    }

    [Fact]
    public async Task Client_lists_the_tools_and_calls_a_read_tool()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var client = await bench.ConnectAsync();

        var names = (await client.ListToolsAsync()).Select(tool => tool.Name).ToList();
        Assert.Contains("oax_get_catalogue", names);
        Assert.Contains("oax_find_apps", names);
        Assert.Contains("oax_get_project_tree", names);
        Assert.Contains("oax_pair_session", names);
        // A tool whose data class the policy does not allow is left out of the list; the
        // data-class test shows that calling it anyway is refused.
        Assert.DoesNotContain("oax_get_resource_pool", names);

        // oax_get_instance is called without pairing and still answers, so not every tool needs
        // the PIN.
        var (isError, text) = await McpTestBench.CallAsync(client, "oax_get_instance");
        Assert.False(isError, text);
        Assert.Contains("\"structureAccess\":\"released\"", text);
        Assert.Contains("\"activity\":\"idle\"", text);
    }

    [Fact]
    public async Task Locked_session_is_refused_until_the_pin_is_given()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        AddGroup(bench, "Belege");
        var client = await bench.ConnectAsync();

        var (refused, refusal) = await McpTestBench.CallAsync(client, "oax_get_project_tree");
        Assert.True(refused);
        Assert.Contains("not paired", refusal);

        // The test takes the PIN straight from the bench's gate, where a user would type it in.
        var (_, paired) = await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));
        Assert.Contains("\"state\":\"unlocked\"", paired);

        var (isError, tree) = await McpTestBench.CallAsync(client, "oax_get_project_tree");
        Assert.False(isError, tree);
        Assert.Contains("\"name\":\"Belege\"", tree);
    }

    [Fact]
    public async Task Wrong_pins_lock_the_gate_and_the_right_pin_is_refused_then()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var client = await bench.ConnectAsync();
        // Picks a guess that always differs from the real PIN: if the PIN is 00000 the guess is
        // 11111, otherwise it is 00000.
        string wrong = bench.PinGate.Pin == "00000" ? "11111" : "00000";

        // Runs MaxAttempts - 1 wrong tries; with a limit of 5, tries 1 to 4 report attemptsLeft 4,
        // 3, 2 and 1, and the next one locks the gate.
        for (int attempt = 1; attempt < OaxMcpPinGate.MaxAttempts; attempt++)
        {
            var (_, answer) = await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", wrong)));
            Assert.Contains("\"state\":\"wrongPin\"", answer);
            Assert.Contains($"\"attemptsLeft\":{OaxMcpPinGate.MaxAttempts - attempt}", answer);
        }
        var (_, last) = await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", wrong)));
        Assert.Contains("\"state\":\"lockedNow\"", last);
        Assert.True(bench.PinGate.IsLocked);

        // Once the gate is locked, even the right PIN gets the state "locked", and tree calls stay
        // refused.
        var (_, locked) = await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));
        Assert.Contains("\"state\":\"locked\"", locked);
        Assert.True((await McpTestBench.CallAsync(client, "oax_get_project_tree")).IsError);

        // Only a new pin from the user lifts the lock.
        bench.PinGate.Regenerate();
        // Pin is read again after Regenerate, so this call sends the new PIN.
        var (_, unlocked) = await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));
        Assert.Contains("\"state\":\"unlocked\"", unlocked);
    }

    [Fact]
    public async Task Data_class_outside_the_policy_is_refused()
    {
        // Entries are split on ';' and trimmed, so " Telemetry" is reported as the unknown name
        // "Telemetry" and ProjectStructure maps to the Structure class.
        var policy = OaxEgressPolicy.Parse("ProjectStructure; Telemetry", out var unknown);
        Assert.Equal(new[] { "Telemetry" }, unknown);
        Assert.True(policy.IsAllowed(OaxDataClass.Structure));
        Assert.False(policy.IsAllowed(OaxDataClass.Resources));

        await using var bench = new McpTestBench("ProjectStructure");
        var client = await bench.ConnectAsync();
        await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));

        // The session is paired, so this refusal comes from the egress policy and not from the PIN
        // gate.
        var (isError, text) = await McpTestBench.CallAsync(client, "oax_get_resource_pool");
        Assert.True(isError);
        Assert.Contains("does not serve", text);
    }

    [Fact]
    public async Task Change_waits_for_approval_and_follows_the_answer()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var group = AddGroup(bench, "Alt");
        var client = await bench.ConnectAsync();
        await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));
        string nodeId = IdOf((await McpTestBench.CallAsync(client, "oax_get_project_tree")).Text, "Alt");

        // The bench answers the next approval question with this value; "decline" must leave the
        // node untouched.
        bench.Answer = "decline";
        var (_, declined) = await McpTestBench.CallAsync(client, "oax_rename_node", Args(("nodeId", nodeId), ("name", "Neu")));
        Assert.Contains("\"approval\":\"declined\"", declined);
        Assert.Equal("Alt", group.DisplayName);
        // A declined change still records its question, so each rename call asks exactly once.
        Assert.Single(bench.Questions);

        bench.Answer = "accept";
        var (isError, applied) = await McpTestBench.CallAsync(client, "oax_rename_node", Args(("nodeId", nodeId), ("name", "Neu")));
        Assert.False(isError, applied);
        Assert.Contains("\"applied\":true", applied);
        Assert.Equal("Neu", group.DisplayName);
        Assert.Equal(2, bench.Questions.Count);
        // The second question text names the new display name.
        Assert.Contains("Neu", bench.Questions[1]);
    }

    /// <summary>
    /// An Import app under the root that has read a 5-row CSV (result "Table": Name, Amount), with
    /// the given further parameters, and a paired client.
    /// </summary>
    private static async Task<(ModelContextProtocol.Client.McpClient Client, AppNodeHandler Import)> ImportedAsync(McpTestBench bench, params BaseParameterSignature[] parameters)
    {
        // Header plus 5 data rows, separated by semicolons.
        string csv = bench.WriteFile("in.csv", "Name;Amount\nA;5\nB;20\nC;11\nD;2\nE;7\n");
        // The file parameter takes a single path and is put in front of any extra parameters
        // passed by the caller.
        var file = new TextParameterSignature("file", 1) { MaxAssignments = 1 };
        var import = TestProjectBuilder.AddApp(bench.Project, bench.Project.RootNode, TestProjectBuilder.CreateApp<ImportApp>(
            bench.Project, "Import", CoreJobTests.ImportSource, SourceCodeLanguage.CSharp, parameters.Prepend(file).ToArray()));
        ((TextParameterSignature)import.App.GetParameterSignature("file")).AssignFromString(csv, bench.Project);
        // Expects Run to return null and the app to reach Executed, so the "Table" result exists
        // before a tool reads it.
        Assert.Null(TestProjectBuilder.Run(import.GetExecuteTask()));
        Assert.Equal(BaseApp.Status.Executed, import.App.ExecutionStatus);

        var client = await bench.ConnectAsync();
        await McpTestBench.CallAsync(client, "oax_pair_session", Args(("pin", bench.PinGate.Pin)));
        return (client, import);
    }

    /// <summary>
    /// Optional, single-assignment column mapping accepting every column type; callers turn on
    /// CanFilter, CanSort or IsImportMapping to choose what it stands for.
    /// </summary>
    private static ColumnMappingParameterSignature Mapping(string name) =>
        new(name, 2, ColumnMappingParameterSignature.AllowedColumnTypes.All) { MaxAssignments = 1, IsOptional = true };

    /// <summary>
    /// Column entries use the same pair form as tool arguments, so a repeated key throws in the
    /// same way.
    /// </summary>
    private static Dictionary<string, object> Column(params (string Name, object Value)[] values) => Args(values);

    /// <summary>
    /// Declines, then accepts the mapping change; returns the parameter's mapping after the accept.
    /// </summary>
    private static async Task<ColumnMappingDataObject> DeclineThenAcceptAsync(McpTestBench bench, ModelContextProtocol.Client.McpClient client,
        AppNodeHandler node, Dictionary<string, object> arguments)
    {
        // The signature is found by the "mappingParameter" argument, which therefore must be
        // present and a string.
        var signature = node.App.GetParameterSignature((string)arguments["mappingParameter"]);
        bench.Answer = "decline";
        var (_, declined) = await McpTestBench.CallAsync(client, "oax_set_parameters", arguments);
        Assert.Contains("\"approval\":\"declined\"", declined);
        // A declined change must leave the parameter with no assignment at all.
        Assert.False(signature.IsAssigned);

        bench.Answer = "accept";
        var (isError, applied) = await McpTestBench.CallAsync(client, "oax_set_parameters", arguments);
        Assert.False(isError, applied);
        Assert.Contains("\"applied\":true", applied);
        // After accepting, the parameter must hold exactly one assignment, and its data object
        // must be a ColumnMappingDataObject.
        return Assert.IsType<ColumnMappingDataObject>(Assert.Single(signature.Assignments).DataObject);
    }

    [Fact]
    public async Task Rerunning_an_executed_app_names_the_node_losing_its_results()
    {
        // Execution is added to the policy because oax_run_node runs a node.
        await using var bench = new McpTestBench("ProjectStructure; Execution");
        var (client, import) = await ImportedAsync(bench);
        string importId = IdOf((await McpTestBench.CallAsync(client, "oax_get_project_tree")).Text, "Import");

        bench.Answer = "decline";
        var (_, declined) = await McpTestBench.CallAsync(client, "oax_run_node", Args(("nodeId", importId)));

        Assert.Contains("\"approval\":\"declined\"", declined);
        // The import has already been executed, so running it again would drop its own results;
        // the question counts that 1 node.
        Assert.Contains("ExecuteNodesLosingResults = 1,", Assert.Single(bench.Questions));
        // After a decline the import's results are still there.
        Assert.NotEmpty(import.App.Results);
    }

    [Fact]
    public async Task Filter_is_asked_as_a_filter_and_set_only_on_accept()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var signature = Mapping("filter");
        signature.CanFilter = true;
        // The import gets no extra parameters here; the filter signature belongs to the
        // calculation app added next.
        var (client, _) = await ImportedAsync(bench);
        var node = TestProjectBuilder.AddApp(bench.Project, bench.Project.RootNode, TestProjectBuilder.CreateApp<CalculationApp>(bench.Project, "Auswahl", "", SourceCodeLanguage.CSharp, signature));
        string tree = (await McpTestBench.CallAsync(client, "oax_get_project_tree")).Text;

        // Two Equal conditions on Name: "B" on the default lane and "D" on lane 1, which gives 2
        // conditions on 2 lanes.
        var mapping = await DeclineThenAcceptAsync(bench, client, node, Args(("nodeId", IdOf(tree, "Auswahl")), ("mappingParameter", "filter"),
            ("sourceNodeId", IdOf(tree, "Import")), ("sourceResult", "Table"),
            ("columns", new[] { Column(("columnName", "Name"), ("condition", "Equal"), ("compareValue", "B")), Column(("columnName", "Name"), ("condition", "Equal"), ("compareValue", "D"), ("lane", 1)) })));

        Assert.Contains("Kind = SetFilter,", bench.Questions[0]);
        Assert.Contains("ConditionCount = 2, LaneCount = 2,", bench.Questions[0]);
        Assert.Equal("Table", mapping.Reference.ItemID);
        // Both conditions use Name, and the mapping lists that column once.
        Assert.Equal(new[] { "Name" }, mapping.ColumnNames);
        // The lanes combine as alternatives: rows A and C match neither lane, B matches the
        // default lane and D matches lane 1, so the result is false, true, false, true.
        Assert.Equal(new[] { false, true, false, true }, new[] { "A", "B", "C", "D" }.Select(name => mapping.CombinedFilterFunction(new object[] { name })));
    }

    [Fact]
    public async Task Column_mapping_is_asked_with_its_mode_and_set_only_on_accept()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var signature = Mapping("order");
        signature.CanSort = true;
        var (client, _) = await ImportedAsync(bench);
        var node = TestProjectBuilder.AddApp(bench.Project, bench.Project.RootNode, TestProjectBuilder.CreateApp<CalculationApp>(bench.Project, "Sortieren", "", SourceCodeLanguage.CSharp, signature));
        string tree = (await McpTestBench.CallAsync(client, "oax_get_project_tree")).Text;

        // Amount is sorted Descending and Name has no sortMode, which the final check shows
        // becomes Ascending.
        var mapping = await DeclineThenAcceptAsync(bench, client, node, Args(("nodeId", IdOf(tree, "Sortieren")), ("mappingParameter", "order"),
            ("sourceNodeId", IdOf(tree, "Import")), ("sourceResult", "Table"),
            ("columns", new[] { Column(("columnName", "Amount"), ("sortMode", "Descending")), Column(("columnName", "Name")) })));

        Assert.Contains("Kind = SetColumnMapping,", bench.Questions[0]);
        // The parameter held no columns before, so both columns count as added and none as
        // removed.
        Assert.Contains("MappingMode = sort, MappingParameterName = order, MappingColumnsAdded = 2, MappingColumnsRemoved = 0,", bench.Questions[0]);
        Assert.Equal(new[] { ("Amount", SortSettings.SortMode.Descending), ("Name", SortSettings.SortMode.Ascending) },
            mapping.SortSetup.Select(sort => (sort.ColumnName, sort.Mode)));
    }

    [Fact]
    public async Task Import_mapping_is_asked_with_the_nodes_losing_results_and_set_only_on_accept()
    {
        await using var bench = new McpTestBench("ProjectStructure");
        var signature = Mapping("columns");
        signature.IsImportMapping = true;
        // Here the import-mapping signature is a parameter of the import app itself, so no source
        // node or result is passed in the arguments.
        var (client, import) = await ImportedAsync(bench, signature);
        string tree = (await McpTestBench.CallAsync(client, "oax_get_project_tree")).Text;

        // Maps source column position 1 (Amount) to the destination column "Betrag" with type
        // RealNumber.
        var mapping = await DeclineThenAcceptAsync(bench, client, import, Args(("nodeId", IdOf(tree, "Import")), ("mappingParameter", "columns"),
            ("columns", new[] { Column(("columnName", "Amount"), ("sourceColumnPosition", 1), ("destColumnName", "Betrag"), ("destType", "RealNumber")) })));

        // The only affected node is the import itself, and the question's TargetName is empty.
        Assert.Contains("Kind = SetImportMapping, TargetName = , AffectedNodeCount = 1,", bench.Questions[0]);
        Assert.Contains("ImportColumnsChanged = 1, ImportColumnCount = 1, ImportColumnsRemoved = 0, ImportSchemaChanged = True,", bench.Questions[0]);
        Assert.True(mapping.IsBasedOnImportMapping);
        // Position 1 is zero-based: the row {"A", "5"} yields "5", and with the argument false the
        // value comes back as the text "5".
        Assert.Equal(new object[] { "5" }, mapping.GetImportValueMappingFunction(false)(new object[] { "A", "5" }));
    }

    [Fact]
    public void Docs_loaders_read_front_matter()
    {
        // Builds a throwaway docs tree with an apps folder holding one markdown profile and a
        // concepts folder holding an index and one topic.
        string dir = Directory.CreateTempSubdirectory("oax-docs-").FullName;
        string apps = Directory.CreateDirectory(Path.Combine(dir, "apps")).FullName;
        string concepts = Directory.CreateDirectory(Path.Combine(dir, "concepts")).FullName;
        // The profile fields are read from the front matter between the "---" lines; the summary
        // is expected to be only the first sentence under "## Zweck".
        File.WriteAllText(Path.Combine(apps, "Sort.md"),
            "---\nglobalId: Sort\nappName: Sortieren\nappVersion: 2.1\ndocVersion: 3\nrowEffect: keep\n---\n\n# Sortieren\n\n## Zweck\nSortiert die Zeilen. Mehr steht unten.\n");
        File.WriteAllText(Path.Combine(concepts, "_index.json"),
            "{\"about\":\"Begriffe\",\"concepts\":[{\"topic\":\"nodes\",\"file\":\"nodes.md\",\"title\":\"Knoten\",\"purpose\":\"Was ein Knoten ist\"}]}");
        File.WriteAllText(Path.Combine(concepts, "nodes.md"), "---\ntitle: Knoten\n---\n\n# Knoten\n\n## Arten\nGruppe und App.\n");
        var settings = new SystemSettings { AppDocsDir = apps, ConceptDocsDir = concepts };

        // The loaders are static, so they are invalidated before reading and again in finally;
        // otherwise state from other tests or this temp folder would carry over.
        AppDocsLoader.Invalidate();
        ConceptDocsLoader.Invalidate();
        try
        {
            OaxAppDocLibrary library = AppDocsLoader.Get(settings, null);
            OaxAppProfileInfo profile = Assert.Single(library.Profiles);
            Assert.Equal("Sort", profile.GlobalId);
            Assert.Equal("Sortieren", profile.Name);
            Assert.Equal("2.1", profile.AppVersion);
            Assert.Equal("keep", profile.RowEffect);
            Assert.Equal("Sortiert die Zeilen.", profile.Summary);
            Assert.Equal(3, library.DocVersion);
            // TryGetText returns the body after the front matter, starting at the heading.
            Assert.StartsWith("# Sortieren", library.TryGetText("Sort", null));

            OaxConceptLibrary concept = ConceptDocsLoader.Get(settings, null);
            Assert.Equal("Begriffe", concept.About);
            // Concept topics come from _index.json, which supplies each topic's title and file.
            Assert.Equal("Knoten", Assert.Single(concept.Topics).Title);
            Assert.StartsWith("# Knoten", concept.TryGetText("nodes"));
        }
        finally
        {
            AppDocsLoader.Invalidate();
            ConceptDocsLoader.Invalidate();
            Directory.Delete(dir, true);
        }
    }
}
