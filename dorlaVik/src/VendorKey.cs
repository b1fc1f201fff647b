using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace dorlaVik
{

/// <summary>
/// A vendor's key as read from a vendor key file (XML of this class): its Guid, owner, creation
/// date and RSA key in .NET XML form. PublicKey verifies; PrivateKey is present only in the file the
/// vendor holds, and only then can CreateSignature sign. This class never makes a key.
/// Signatures are Base64, RSA PKCS#1 v1.5 over SHA-1 of the UTF-8 text (as VerifyHandler checks).
/// As vendor certificate (*.vCert) it also holds Signature: the program maker's signature over its
/// Guid, owner and public key.
/// </summary>
[Serializable]
public class VendorKey
{
    public Guid Guid;
    public OwnerKeyInfo Owner;
    public DateTime CreatedAt;
    public string PublicKey;
    public string PrivateKey;
    public string Signature;

    // nur für XML -Serialisierung
    protected VendorKey()
    {
        Owner = new OwnerKeyInfo();
    }

    public static VendorKey Load(string psFilename)
    {
        return new XmlSerilizationHandler<VendorKey>().LoadFromFile(psFilename);
    }

    /// <summary>
    /// True when Signature verifies with the maker's public key over the Guid, the owner's fields
    /// and PublicKey, one per line; an unsigned certificate does not verify.
    /// </summary>
    public bool VerifyCertificate(string psMakerPublicKey)
    {
        OwnerKeyInfo o = Owner ?? new OwnerKeyInfo();
        string sContent = string.Join("\n", Guid.ToString("D"), o.Firstname, o.Lastname, o.Company, o.Adress, o.Email, o.Country, PublicKey);
        return new VerifyHandler().VerifySignature(sContent, Signature, psMakerPublicKey);
    }

    public bool VerifySignature(string psContent, string psSignature)
    {
        return new VerifyHandler().VerifySignature(psContent, psSignature, PublicKey);
    }

    public bool VerifySignature(byte[] pbData, string psSignature)
    {
        return new VerifyHandler().VerifySignature(pbData, psSignature, PublicKey);
    }

    /// <summary>
    /// Signs with the private key of the loaded vendor key file; a file without one throws.
    /// </summary>
    public string CreateSignature(string psContent)
    {
        if (string.IsNullOrEmpty(PrivateKey))
            throw new InvalidOperationException("The vendor key " + Guid.ToString("D") + " holds no private key.");

        using (var oRsa = RSA.Create()) {
            oRsa.FromXmlString(PrivateKey);
            return Convert.ToBase64String(oRsa.SignData(Encoding.UTF8.GetBytes(psContent), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }
    }
}
}
