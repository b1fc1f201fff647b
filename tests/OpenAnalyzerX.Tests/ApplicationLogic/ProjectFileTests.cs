/*
 * Round-trip tests of the project file. BuildProject creates one fixed project through the API: a
 * group, two nested calculation apps, a text assignment, a property reference from the second app
 * to the first, a project parameter and a warning note. The first test saves it, loads it and
 * compares the loaded tree. The other two tests edit the saved XML's version header: 1.0 must be
 * converted after a backup is written, and 2.0 must be refused. Each test gets its own temp root
 * from a fresh TestProjectBuilder.
 */
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using Xunit;
using static OpenAnalyzerX.Tests.ApplicationLogic.TestProjectBuilder;

namespace OpenAnalyzerX.Tests.ApplicationLogic;

/// <summary>
/// xUnit creates a new instance for every test, so each test has its own TestProjectBuilder and
/// temp root, and Dispose deletes that root afterwards.
/// </summary>
public class ProjectFileTests : IDisposable
{
    private readonly TestProjectBuilder _b = new TestProjectBuilder();

    public void Dispose() => _b.Dispose();

    /// <summary>
    /// A minimal script with an empty Run body; these tests never execute it, they only need it to
    /// be stored and restored with the app.
    /// </summary>
    private const string Source = "using ApplicationLogic.Apps.DataProviders;\npublic partial class Script { public void Run(CalculationDataProvider poHost) { } }";

    private (Project project, AppNodeHandler first, AppNodeHandler second) BuildProject()
    {
        Project project = _b.NewProject();
        var group = new GroupNodeHandler(project) { DisplayName = "Checks" };
        project.RootNode.AddChild(group);
        // "who" accepts at most one assignment, so the single assignment made two lines below
        // fills it.
        AppNodeHandler first = AddApp(project, group, CreateApp<CalculationApp>(project, "First", Source, parameters: new TextParameterSignature("who", 1) { MaxAssignments = 1 }));
        // Second is added under first, not under the group, so loading must rebuild a parent chain
        // two levels deep.
        AppNodeHandler second = AddApp(project, first, CreateApp<CalculationApp>(project, "Second", Source, parameters: new TableReferenceParameterSignature("table", 2) { MaxAssignments = 1 }));
        ((TextParameterSignature)first.App.GetParameterSignature("who")).AssignFromString("Welt", project);
        // The reference is stored as first's LocalID plus the property name, which is why it can
        // be resolved again in a loaded project.
        second.App.GetParameterSignature("table").AssignPropertyReference(first.LocalID, "Table", project);
        // Registers "who" as a project parameter by LocalID and name; after loading,
        // Is_ProjectParameter must still recognise it.
        project.AddProjectParameter(new ParameterReference(first.LocalID, "who"));
        first.Note = new Note("prüfen", NoteCategory.Warning);
        return (project, first, second);
    }

    [Fact]
    public void ProjectIsSavedAndLoadedAgain()
    {
        var (project, first, second) = BuildProject();
        // The file is named "p", and the loaded ProjectName is expected to be "p", so the name is
        // taken from the file name without its extension.
        string path = Path.Combine(_b.Root, "p" + global::ApplicationLogic.Application.ProjectFileExtension);
        project.Save(path);
        // The saved project's database is closed before the same path is loaded again.
        project.Database.Close();

        Project loaded = Project.Load(path, _b.Application);

        Assert.Equal("p", loaded.ProjectName);
        Assert.Equal(Project.ProjectVersion, loaded.Version);
        // The file was written at the current version, so loading runs no conversion and leaves
        // ProjConvInfo null.
        Assert.Null(loaded.ProjConvInfo);
        var group = Assert.IsType<GroupNodeHandler>(Assert.Single(loaded.RootNode.Children));
        Assert.Equal("Checks", group.DisplayName);
        AppNodeHandler loadedFirst = loaded.GetAppNode(first.LocalID);
        AppNodeHandler loadedSecond = loaded.GetAppNode(second.LocalID);
        // Assert.Same checks that parents and project links point to the instances created by this
        // load, not to the objects of the saved project.
        Assert.Same(group, loadedFirst.ParentHandler);
        Assert.Same(loadedFirst, loadedSecond.ParentHandler);
        Assert.Same(loaded, loadedSecond.App.Project);
        Assert.Equal(NoteCategory.Warning, loadedFirst.Note.Category);
        Assert.Equal("Welt", loadedFirst.App.GetParameterSignature("who").GetAssignedDataObject().Value);
        Assert.True(loaded.Is_ProjectParameter(loadedFirst.App.GetParameterSignature("who")));
        Assert.Null(new ParameterReference(first.LocalID, "gone").Resolve(loaded));   // a parameter the app no longer has
        // The reference resolves in the loaded project.
        var reference = (global::ApplicationLogic.Assignments.ReferenceAssignment)Assert.Single(loadedSecond.App.GetParameterSignature("table").Assignments);
        Assert.Same(loaded, reference.Project);
        // Resolving the reference through the loaded project must give the very node object that
        // GetAppNode returned.
        Assert.Same(loadedFirst, reference.Reference.GetReferencedNode(loaded));
        Assert.NotNull(loaded.Database);
    }

    [Fact]
    public void OlderProjectFileIsConvertedAfterItsBackupIsWritten()
    {
        var (project, first, _) = BuildProject();
        // The literal ".oapx" extension matters because the backup is searched as "*_BAK.oapx"
        // below.
        string path = Path.Combine(_b.Root, "old.oapx");
        project.Save(path);
        project.Database.Close();
        // with a text filter of the old form whose compare length has two digits
        string oldXml = File.ReadAllText(path).Replace("<Version>1.2</Version>", "<Version>1.0</Version>\n  <FilterSettings xsi:type=\"TextFilterSettings\">\n" +
            "    <CompareValue></CompareValue>\n    <CompareLength>12</CompareLength>\n    <Criteria>Equal</Criteria>\n    <CaseSensitive>false</CaseSensitive>\n  </FilterSettings>");
        // string.Replace changes nothing if the saved header is not exactly
        // "<Version>1.2</Version>", so this test and the next depend on the version currently
        // written.
        File.WriteAllText(path, oldXml);

        Project loaded = Project.Load(path, _b.Application);

        Assert.Equal("1.0", loaded.ProjConvInfo.ProjectVersionFrom);
        Assert.Equal(Project.ProjectVersion, loaded.ProjConvInfo.ProjectVersionTo);
        Assert.NotNull(loaded.GetAppNode(first.LocalID));
        string backupDir = _b.Application.SystemSettings.ResolvedBackupDir;
        // There must be exactly one backup, and its text must equal oldXml, which shows the file
        // was copied before conversion rewrote anything.
        string backup = Assert.Single(Directory.GetFiles(backupDir, "*_BAK.oapx"));
        Assert.Equal(oldXml, File.ReadAllText(backup));
        Assert.True(File.Exists(Path.Combine(backupDir, Project.BackupRegisterFileName)));

        // Saving writes the current version.
        loaded.Save();
        // Save() with no argument writes back to the path the project was loaded from.
        Assert.Contains("<Version>1.2</Version>", File.ReadAllText(path));
    }

    [Fact]
    public void NewerProjectFileIsRefused()
    {
        var (project, _, _) = BuildProject();
        string path = Path.Combine(_b.Root, "new.oapx");
        project.Save(path);
        // No converter exists from 2.0 to the current version, so Load throws before it builds a
        // project.
        File.WriteAllText(path, File.ReadAllText(path).Replace("<Version>1.2</Version>", "<Version>2.0</Version>"));

        var ex = Assert.Throws<OAException>(() => Project.Load(path, _b.Application));
        // The expected text is built from the same language resource with both versions filled in,
        // so the test keeps working if the wording changes.
        Assert.Equal(string.Format(global::ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T2_ConverterFromToDoesNotExist, "2.0", Project.ProjectVersion), ex.Message);
    }
}
