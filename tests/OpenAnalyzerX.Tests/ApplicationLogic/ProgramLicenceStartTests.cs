using System.Security.Cryptography;
using ApplicationLogic;
using ApplicationLogic.Exceptions;
using dorlaVik;
using NordaRa.Customizing;
using NordaRa.Handlers;
using NordaRa.Settings;
using Xunit;

namespace OpenAnalyzerX.Tests.ApplicationLogic;

/// <summary>
/// The program licence gate of InitApplication: two licence files stop the start, and a licence file that does not
/// verify against the program's public key is refused.
/// </summary>
public class ProgramLicenceStartTests
{
    private static Exception StartWith(TestProjectBuilder b, params string[] licenceFiles)
    {
        string appDir = Path.Combine(b.Root, "app");
        foreach (string name in licenceFiles)
        {
            // A licence file as the program reads it, for this program, but with a random signature.
            LicenseFile licence = LicenseFile.CreateNew();
            licence.LicenseKeys.Add(new LicenseKeyString("License.Scope", "hfp openAnalyzerX"));
            licence.Signature = Convert.ToBase64String(RandomNumberGenerator.GetBytes(512));
            new XmlSerilizationHandler<LicenseFile>().SerializeToFile(Path.Combine(appDir, name), licence);
        }
        return Record.Exception(() => b.Application.InitApplication(appDir, Path.Combine(appDir, "SystemConfig.xml"),
            b.Application.SystemSettings, new UserSettings(), new LanguageHandler()));
    }

    [Fact]
    public void TwoLicenceFilesStopTheStart()
    {
        using var b = new TestProjectBuilder();
        Assert.IsType<MultipleLicenseException>(StartWith(b, "a.oaalx", "b.oaalx"));
    }

    [Fact]
    public void LicenceThatDoesNotVerifyIsRefused()
    {
        using var b = new TestProjectBuilder();
        // The maker's key is there, so the refusal comes from the signature check.
        Assert.False(string.IsNullOrEmpty(DLLCustomPart.PublicVendorKey));
        Exception exception = StartWith(b, "a.oaalx");
        Assert.IsType<OAException>(exception);
        var errors = new LanguageHandler().AllText.Messages.Errors;
        Assert.Equal(string.Format(errors.T1_LicenseLoadError, string.Format(errors.T1_LicenseInvalidFile, Path.Combine(b.Root, "app", "a.oaalx"))), exception.Message);
        Assert.Null(b.Application.ApplicationLicense);
    }
}
