using System;
using System.Security.Cryptography;
using System.Text;

namespace dorlaVik
{

/// <summary>
/// RSA public-key verification of licence contents and file bytes. The signature is Base64 text,
/// RSA PKCS#1 v1.5 over SHA-1; texts are taken as UTF-8 bytes. The public key is the RSA key in
/// .NET XML form (&lt;RSAKeyValue&gt;). Anything that cannot be read as key or signature does not
/// verify.
/// </summary>
public class VerifyHandler
{
    public bool VerifySignature(string psContent, string psSignature, string psPublicKey)
    {
        if (psContent == null)
            return false;

        return VerifySignature(Encoding.UTF8.GetBytes(psContent), psSignature, psPublicKey);
    }

    public bool VerifySignature(byte[] pbData, string psSignature, string psPublicKey)
    {
        if (pbData == null || string.IsNullOrEmpty(psSignature) || string.IsNullOrEmpty(psPublicKey))
            return false;

        try {
            byte[] bSignature = Convert.FromBase64String(psSignature);
            using (var oRsa = RSA.Create()) {
                oRsa.FromXmlString(psPublicKey);
                return oRsa.VerifyData(pbData, bSignature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        } catch (FormatException) {
            return false;
        } catch (CryptographicException) {
            return false;
        }
    }
}
}
