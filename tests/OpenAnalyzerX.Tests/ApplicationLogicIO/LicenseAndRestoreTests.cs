/*
 * Tests how TemplateLicenseHandler judges licence files, vendor certificates and edit or take-over
 * rights. It also tests how CustomAppReviews keeps reviews on disk, and how ImportResultBackups
 * brings back a frozen app's results. xUnit builds a new class instance per test, so each test
 * gets its own `_b`, disposed with the class. LicenseDirs supplies the licence and certificate
 * folders the handler constructor takes. NodeWithTableResult builds the fixture for the restore
 * tests: a calculation app marked executed, with a two-row table result and a text result. Those
 * tests freeze it, remove the table or its backup, and check what comes back or what is recorded.
 */
using System.Globalization;
using System.Xml.Serialization;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Licensing;
using ApplicationLogic.Results.ResultRestore;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using dorlaVik;
using NordaRa.Customizing;
using OpenAnalyzerX.Tests.ApplicationLogic;
using Xunit;

namespace OpenAnalyzerX.Tests.ApplicationLogicIO;

/// <summary>
/// Template licences are refused without a valid vendor-signed licence; frozen table results are backed up and restored.
/// </summary>
public class LicenseAndRestoreTests : IDisposable
{
    private readonly TestProjectBuilder _b = new TestProjectBuilder();

    public void Dispose() => _b.Dispose();

    /// <summary>
    /// Creates an app named "Licensed", bound to the given licence key name, with a vendor whose
    /// GUID is new on every call; a licence has to copy that GUID to name this vendor.
    /// </summary>
    private CalculationApp BoundApp(Project project, string binding)
    {
        var app = TestProjectBuilder.CreateApp<CalculationApp>(project, "Licensed", "public partial class Script {}");
        app.LicenseBinding = binding;
        app.VendorInfo = new TemplateVendorInfo(Guid.NewGuid(), "Vendor");
        return app;
    }

    /// <summary>
    /// CreateDirectory returns the folder even when it already exists; the first path goes to the
    /// handler as the licence folder, the second as the certificate folder.
    /// </summary>
    private (string lic, string cert) LicenseDirs()
    {
        return (Directory.CreateDirectory(Path.Combine(_b.Root, "tl")).FullName, Directory.CreateDirectory(Path.Combine(_b.Root, "vc")).FullName);
    }

    [Fact]
    public void UnsignedOrUnreadableTemplateLicencesAreRejected()
    {
        var (licDir, certDir) = LicenseDirs();
        Project project = _b.NewProject();
        CalculationApp app = BoundApp(project, "Template.Filter");

        // A licence naming the app's binding, but not signed by any known vendor certificate, and expired.
        LicenseFile unsigned = LicenseFile.CreateNew();
        // The licence names this app's vendor GUID and its binding key, so the errors expected
        // below concern only its signature and its lapsed expiry.
        unsigned.VendorKeyGuid = app.VendorInfo.VendorGuid;
        unsigned.LicenseKeys.Add(new LicenseKeyString("Template.Filter", "yes"));
        unsigned.LicenseKeys.Add(new LicenseKeyDateTime("License.ExpiryDate", new DateTime(2000, 1, 1)));
        new XmlSerilizationHandler<LicenseFile>().SerializeToFile(Path.Combine(licDir, "unsigned.oatlx"), unsigned);
        // A file that isn't XML at all is expected to be recorded under InvalidSignature as well,
        // and the handler's constructor still completes.
        File.WriteAllText(Path.Combine(licDir, "garbage.oatlx"), "not a licence");

        // The second argument is the vendor key file path, null here; the third test passes a path
        // to a file that does not exist.
        var handler = new TemplateLicenseHandler(_b.Application, null, licDir, certDir);

        // LicenseErrors is keyed by full file path and holds flags, combined with | when one file
        // fails several checks; no file was accepted, so LicenseKey stays empty.
        Assert.Empty(handler.LicenseKey);
        Assert.Equal(TemplateLicenseError.InvalidSignature | TemplateLicenseError.Expired, handler.LicenseErrors[Path.Combine(licDir, "unsigned.oatlx")]);
        Assert.Equal(TemplateLicenseError.InvalidSignature, handler.LicenseErrors[Path.Combine(licDir, "garbage.oatlx")]);
        // The bound app may not run without an accepted licence, while the same handler lets it
        // run once its LicenseBinding is null.
        Assert.False(handler.HasExecuteRights(app));
        app.LicenseBinding = null;
        Assert.True(handler.HasExecuteRights(app));
    }

    [Fact]
    public void VendorCertificateNotSignedByTheProgramsMakerIsNotTrusted()
    {
        var (licDir, certDir) = LicenseDirs();
        // Builds a vendor certificate with a new GUID and a fixed public key, and puts the given
        // text as the last element before the closing tag.
        string Cert(string signature) => $"<?xml version=\"1.0\"?><VendorKey><Guid>{Guid.NewGuid()}</Guid><Owner><Company>Fremd</Company></Owner>" +
            $"<PublicKey>&lt;RSAKeyValue&gt;&lt;Modulus&gt;AQAB&lt;/Modulus&gt;&lt;Exponent&gt;AQAB&lt;/Exponent&gt;&lt;/RSAKeyValue&gt;</PublicKey>{signature}</VendorKey>";
        File.WriteAllText(Path.Combine(certDir, "unsigned" + TemplateLicenseHandler.VendorCertificateExtension), Cert(""));
        // The first certificate has no Signature element; this one holds well-formed base64, so
        // its rejection cannot come from a missing or unreadable element.
        File.WriteAllText(Path.Combine(certDir, "forged" + TemplateLicenseHandler.VendorCertificateExtension), Cert("<Signature>" + Convert.ToBase64String(new byte[512]) + "</Signature>"));

        // The maker's key is there, so the refusal comes from the signature check.
        Assert.False(string.IsNullOrEmpty(DLLCustomPart.PublicVendorKey));

        var handler = new TemplateLicenseHandler(_b.Application, null, licDir, certDir);

        // The test expects the handler to keep neither certificate.
        Assert.Empty(handler.VendorCertificates);
    }

    [Fact]
    public void EditAndTakeOverRightsNeedTheVendorsOwnKey()
    {
        var (licDir, certDir) = LicenseDirs();
        Project project = _b.NewProject();
        CalculationApp vendorApp = BoundApp(project, "Template.Filter");
        var ownApp = TestProjectBuilder.CreateApp<CalculationApp>(project, "Own", "public partial class Script {}");

        // The vendor key path names a file that is never created, so VendorKeyContainer is null.
        var handler = new TemplateLicenseHandler(_b.Application, Path.Combine(_b.Root, "missing.vkey"), licDir, certDir);

        Assert.Null(handler.VendorKeyContainer);
        // With no vendor key of its own, the handler won't let even a developer edit an app bound
        // to another vendor. The app made without BoundApp can be edited by a developer only, and
        // take-over is refused in the case shown.
        Assert.False(handler.HasEditRights(vendorApp, isDeveloper: true));
        Assert.True(handler.HasEditRights(ownApp, isDeveloper: true));
        Assert.False(handler.HasEditRights(ownApp, isDeveloper: false));
        Assert.False(handler.HasTakeOverRights(ownApp, isDeveloper: true));
    }

    /// <summary>
    /// Builds the restore fixture in a fresh project. A GUID in "N" format (32 hex digits) makes
    /// the table name unique per call. The table gets two rows and is referenced by a "Table"
    /// result with a layout, next to a "Note" text result without one. The status is set to
    /// Executed so that a restore can be checked not to reset it.
    /// </summary>
    private (Project project, AppNodeHandler node, string tableName) NodeWithTableResult()
    {
        Project project = _b.NewProject();
        AppNodeHandler node = TestProjectBuilder.AddApp(project, project.RootNode, TestProjectBuilder.CreateApp<CalculationApp>(project, "Calc", "public partial class Script {}"));
        Table table = project.Database.CreateTable("frozen_" + Guid.NewGuid().ToString("N"));
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture);
        inserter.SetHeaders(new List<string> { "Name", "Amount" });
        inserter.InsertRecord(new List<string> { "A", "1" });
        inserter.InsertRecord(new List<string> { "B", "2" });
        inserter.FinishInserting();
        var layout = new TableLayoutDataObject { TableDisplayName = "Eingefroren" };
        // The result holds only the table's name, so the rows themselves have to come back from
        // the database backup; the layout's display name is checked after the restore.
        node.App.CreateResult("Table", new TableReferenceDataObject(table.GetName()), layout);
        node.App.CreateResult("Note", new FreezableTextDataObject { Value = "kept" }, null);
        node.App.ExecutionStatus = BaseApp.Status.Executed;
        return (project, node, table.GetName());
    }

    [Fact]
    public void CustomAppReviewIsKeptInTheUserFolderUntilUnmarked()
    {
        string dir = Path.Combine(_b.Root, "user");
        // CustomAppReviews is static, so the folder set here holds for all later code until it is
        // set back to null at the end.
        CustomAppReviews.Directory = dir;
        CustomAppReviews.Mark(new CustomAppReview("HASH1", "G1", "1.0", "tester", DateTime.UtcNow, "tree"));
        CustomAppReviews.Directory = dir; // read again from the file
        // The review was stored under "HASH1" and is found with "hash1", so the test expects the
        // hash lookup to ignore case.
        Assert.True(CustomAppReviews.TryGet("hash1", out CustomAppReview review));
        Assert.Equal("G1", review.GlobalId);
        // Unmark returns true because an entry was removed; reading the folder again shows the
        // removal reached the file.
        Assert.True(CustomAppReviews.Unmark("HASH1"));
        CustomAppReviews.Directory = dir;
        Assert.False(CustomAppReviews.TryGet("HASH1", out _));
        CustomAppReviews.Directory = null;
    }

    [Fact]
    public void FrozenTableResultIsBackedUpAndRestoredAfterReload()
    {
        var (project, node, tableName) = NodeWithTableResult();

        // Freezing writes the backups; an empty JobExceptions means no backup job failed.
        node.FreezeApp(new NonCancelableTask());
        Assert.True(node.App.IsFrozen);
        Assert.Empty(project.ResultRestore.JobExceptions);

        // The restore infos travel with the project file; the working database may be gone.
        var serializer = new XmlSerializer(typeof(ResultRestoreHandler), global::ApplicationLogic.Application.EXTRA_TYPES);
        // The serializer is given EXTRA_TYPES, the extra types XmlSerializer must know to write
        // and read derived objects held by the handler; the handler is written to a string and
        // read back.
        using var sw = new StringWriter();
        serializer.Serialize(sw, project.ResultRestore);
        // The handler is replaced by its deserialized copy, and RebuildAfterLoad is called on that
        // copy, as when a project file is loaded.
        project.ResultRestore = (ResultRestoreHandler)serializer.Deserialize(new StringReader(sw.ToString()));
        project.ResultRestore.RebuildAfterLoad(project);
        // Dropping the table and clearing results and properties leaves the backup as the only
        // source of what the assertions below find.
        project.Database.DropTable(tableName);
        node.App.ClearResults();
        node.App.ClearProperties();

        node.ImportResultBackups();

        Assert.Empty(project.ResultRestore.JobExceptions);
        // The restored table result keeps the table name and layout, and the table has its two
        // rows again.
        var restored = Assert.IsType<TableReferenceResult>(node.App.Results[0]);
        Assert.Equal(tableName, restored.TableName);
        Assert.Equal("Eingefroren", restored.Layout.TableDisplayName);
        Assert.Equal(2, project.Database.GetTable(tableName).GetRowCount());
        Assert.Equal("kept", node.App.GetProperty("Note").Value);
        Assert.Equal(BaseApp.Status.Executed, node.App.ExecutionStatus);
    }

    [Fact]
    public void UnfreezingDeletesTheBackupAndRestoreFailuresAreRecorded()
    {
        var (project, node, tableName) = NodeWithTableResult();
        node.FreezeApp(new NonCancelableTask());
        // The backup is named after the table with ".oabk" and lies in the database's backup
        // location.
        string backup = Path.Combine(project.Database.GetBackupLocation(), tableName + ".oabk");
        Assert.True(File.Exists(backup));

        // backup lost while frozen: the restore job fails and is recorded
        File.Delete(backup);
        project.Database.DropTable(tableName);
        node.ImportResultBackups();
        // Exactly one failure is recorded, and its value carries the exception in Item2.
        Assert.IsType<FileNotFoundException>(Assert.Single(project.ResultRestore.JobExceptions).Value.Item2);

        // Unfreezing clears the frozen flag and removes the restore infos kept under the node's
        // LocalID.
        node.UnFreezeApp();
        Assert.False(node.App.IsFrozen);
        Assert.Empty(project.ResultRestore.GetRestoreInfos(node.LocalID));
    }
}
