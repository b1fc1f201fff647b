using ApplicationLogic;
using ApplicationLogic.Exceptions;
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
            File.WriteAllText(Path.Combine(appDir, name), "<License><Signature>AAAA</Signature></License>");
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
        Exception exception = StartWith(b, "a.oaalx");
        Assert.IsType<OAException>(exception);
        Assert.Null(b.Application.ApplicationLicense);
    }
}
