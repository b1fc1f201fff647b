using System.Xml.Serialization;
using dorlaVik;
using NordaRa.Customizing;
using NordaRa.GeneralTypes;
using NordaRa.Handlers;
using NordaRa.Licensing;
using Xunit;

namespace OpenAnalyzerX.Tests.Licensing;

/// <summary>
/// The program licence checks that reject without any key: no key is made and nothing is signed;
/// the signatures used here are random bytes.
/// </summary>
public class LicenseRejectionTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oax-lic-").FullName;
    private readonly LanguageHandler _texts = new LanguageHandler();

    public void Dispose() => Directory.Delete(_dir, true);

    private static string RandomSignature() => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(512));

    private static LicenseFile NewLicense(params LicenseBinding[] bindings)
    {
        LicenseFile lic = LicenseFile.CreateNew();
        lic.LicenseKeys.Add(new LicenseKeyString("License.Scope", "hfp openAnalyzerX"));
        lic.LicenseKeys.Add(new LicenseKeyDateTime("License.ExpiryDate", new DateTime(1900, 1, 1)));
        lic.LicenseBindings.AddRange(bindings);
        return lic;
    }

    private string Write(LicenseFile lic, string name = "app.oaalx")
    {
        string path = Path.Combine(_dir, name);
        using (var writer = new StreamWriter(path))
            new XmlSerializer(typeof(LicenseFile)).Serialize(writer, lic);
        return path;
    }

    [Fact]
    public void MissingLicenseFileIsRejected()
    {
        string path = Path.Combine(_dir, "none.oaalx");
        var ex = Assert.Throws<AppFrameException>(() => new ApplicationLicenseHandler(path, _texts));
        Assert.Equal(string.Format(_texts.AllText.Messages.Errors.T1_LicenseFileNotFound, path), ex.Message);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UnsignedOrBrokenLicenseIsRejected(bool wellFormed)
    {
        string path;
        if (wellFormed)
        {
            path = Write(NewLicense(), "unsigned.oaalx");
        }
        else
        {
            path = Path.Combine(_dir, "broken.oaalx");
            File.WriteAllText(path, "<LicenseFile><Signature>abc</Signature>");
        }
        var ex = Assert.Throws<AppFrameException>(() => new ApplicationLicenseHandler(path, _texts));
        Assert.Equal(path, ex.Hint);
        // An unsigned licence fails the signature check; a file that is no licence fails to load.
        var errors = _texts.AllText.Messages.Errors;
        string reason = wellFormed
            ? string.Format(errors.T1_LicenseInvalidFile, path)
            : Assert.IsType<InvalidOperationException>(ex.InnerException).Message;
        Assert.Equal(string.Format(errors.T1_LicenseLoadError, reason), ex.Message);
    }

    [Fact]
    public void ChangedSignedFileFailsAndMissingFileThrows()
    {
        // The licence lists program files with their signature; a file whose bytes do not match
        // fails. The listed name uses Windows separators and is found on this system too.
        Directory.CreateDirectory(Path.Combine(_dir, "bin"));
        File.WriteAllText(Path.Combine(_dir, "bin", "part.dll"), "changed content");
        LicenseFile lic = NewLicense();
        var signature = new FileSignature(@"bin\part.dll") { Signature = RandomSignature() };
        lic.FileSignatures.Add(signature);
        // The maker's key is there, so the refusal below comes from the signature check.
        Assert.False(string.IsNullOrEmpty(DLLCustomPart.PublicVendorKey));

        Assert.False(lic.VerifyFileSignatures(_dir + @"\", DLLCustomPart.PublicVendorKey));

        lic.FileSignatures.Add(new FileSignature(@"bin\missing.dll") { Signature = RandomSignature() });
        lic.FileSignatures.Remove(signature);
        var ex = Assert.Throws<Exception>(() => lic.VerifyFileSignatures(_dir + @"\", DLLCustomPart.PublicVendorKey));
        Assert.Contains("missing.dll", ex.Message);
    }

    [Fact]
    public void BindingsRejectOtherMachineAndAcceptCurrentUser()
    {
        LicenseFile other = NewLicense(new LicenseBindingString("MachineName", "NOT-THIS-MACHINE,OTHER"));
        Assert.False(other.CheckBindings());
        Assert.Equal(new[] { "CheckMachineName" }, other.BindingCheckErrors);

        LicenseFile mine = NewLicense(
            new LicenseBindingString("WindowsUserName", "someone," + Environment.UserName.ToLowerInvariant()),
            new LicenseBindingString("MachineName", Environment.MachineName.ToLowerInvariant()));
        Assert.True(mine.CheckBindings());
        Assert.Empty(mine.BindingCheckErrors);
    }

    private string VendorKeyFile(Guid guid, string signature, string name)
    {
        // A key file as a vendor would hold it, but with a public key only (no key is made here).
        string path = Path.Combine(_dir, name);
        File.WriteAllText(path, $"<?xml version=\"1.0\"?><VendorKey><Guid>{guid}</Guid><Owner><Company>Fremd</Company></Owner>" +
            "<PublicKey>&lt;RSAKeyValue&gt;&lt;Modulus&gt;AQAB&lt;/Modulus&gt;&lt;Exponent&gt;AQAB&lt;/Exponent&gt;&lt;/RSAKeyValue&gt;</PublicKey>" + signature + "</VendorKey>");
        return path;
    }

    [Fact]
    public void MasterKeyWithoutMakerSignedCertificateIsNotRegistered()
    {
        Guid guid = Guid.NewGuid();
        // The maker's key is there, so the refusal below comes from the signature check.
        Assert.False(string.IsNullOrEmpty(DLLCustomPart.PublicVendorKey));
        // A certificate for the key whose maker's signature is forged: it is not registered.
        VendorKeyRegistry.Register(new[] { VendorKey.Load(VendorKeyFile(guid, "<Signature>" + RandomSignature() + "</Signature>", "forged.vCert")) });
        Assert.Empty(VendorKeyRegistry.LegacyKeys);

        string keyFile = VendorKeyFile(guid, "", "master.vkey");
        Assert.False(VendorKeyRegistry.IsRegisteredVendorKey(VendorKey.Load(keyFile)));
        var ex = Assert.Throws<InvalidDataException>(() => LegacyListWriter.LoadMasterKey(keyFile, "master.vkey", VendorKeyRegistry.IsRegisteredVendorKey));
        Assert.StartsWith("'master.vkey' ist kein registrierter Herstellerschlüssel", ex.Message);
    }

    [Fact]
    public void LegacyListIsNotWrittenWithoutRegisteredKeyOrFolder()
    {
        VendorKeyRegistry.Register(null);
        VendorKey key = VendorKey.Load(VendorKeyFile(Guid.NewGuid(), "", "master.vkey"));
        string target = Path.Combine(_dir, "list.leg");
        var entries = new List<AppSignatureEntry> { new AppSignatureEntry("App", "1.0", key.Guid, SignatureListFormat.NormalizeSignature(RandomSignature()).Signature) };

        Assert.Throws<DirectoryNotFoundException>(() => LegacyListWriter.CheckTarget(Path.Combine(_dir, "missing", "list.leg")));
        Assert.Throws<InvalidOperationException>(() => LegacyListWriter.Write(target, entries, VendorKeyRegistry.LegacyKeys, key,
            LegacyListWriter.KeyNameOf("master.vkey", key), LegacyListMeta.Common("test", "OaxReviewed", "20260101000000")));
        Assert.False(File.Exists(target));
        Assert.Throws<InvalidDataException>(() => SignatureListFormat.NormalizeSignature("kein Base64!"));
    }
}
