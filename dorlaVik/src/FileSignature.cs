/*
 * Pairs a file path, relative to a base directory, with a signature string, and checks that the
 * file's bytes still match that signature. The two Verifiy overloads differ only in how the check
 * is made: one goes through a VendorKey object, the other through a VerifyHandler given a public
 * key string. LicenseFile keeps a list of these. It puts Filename and SignatureValue into the text
 * it signs and calls Verifiy for each entry.
 */
using System;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik
{

[Serializable]
public class FileSignature
{
    /// <summary>
    /// Public fields so the XML serializer writes and reads them; Filename and SignatureValue
    /// expose the same values read-only.
    /// </summary>
    public string RelativeFilename = null;
    public string Signature = null;
    // nur für XML -Serialisierung
    protected FileSignature()
    {
    }

    public string Filename
    {
        get
        {
            return RelativeFilename;
        }
    }

    public string SignatureValue
    {
        get
        {
            return Signature;
        }
    }

    /// <summary>
    /// Joins base path and relative name with the separators of the running system, whether the
    /// licence writes "\\" or "/".
    /// </summary>
    private string GetFullPath(string psBasePath)
    {
        // Example on Linux: base "C:\lic" and name "bin\a.dll" are both converted to forward
        // slashes before joining, giving "C:/lic/bin/a.dll".
        return System.IO.Path.Join(ToLocalSeparators(psBasePath), ToLocalSeparators(RelativeFilename));
    }

    private static string ToLocalSeparators(string psPath)
    {
        return psPath?.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
    }

    public FileSignature (string psFilename) {
        RelativeFilename = psFilename;
    }

    /// <summary>
    /// Returns false without touching the disk when Signature is empty. Any failure while loading
    /// or verifying is rethrown as a new Exception naming base path and file, without the original
    /// as inner exception.
    /// </summary>
    public bool Verifiy (string psBasePath, VendorKey poOwnerKey){
        bool bRet = false;

        try {
            if (string.IsNullOrEmpty(Signature)) {
                // keine Signatur vorhanden -> FALSE
                return false;
            }
            var fileBytes = FileHandler.LoadFileByte(GetFullPath(psBasePath));
            bRet = poOwnerKey.VerifySignature(fileBytes, Signature);
        } catch (Exception ex) {
            ProjectData.SetProjectError(ex);
            throw new Exception("Error loading File: " + psBasePath + RelativeFilename);
        }

        return bRet;
    }

    /// <summary>
    /// Same steps as the VendorKey overload, but the check goes through a new VerifyHandler given
    /// the public key string.
    /// </summary>
    public bool Verifiy (string psBasePath, string psPublicKey){
        bool bRet = false;

        try {
            if (string.IsNullOrEmpty(Signature)) {
                // keine Signatur vorhanden -> FALSE
                return false;
            }

            var fileBytes = FileHandler.LoadFileByte(GetFullPath(psBasePath));

            var verifyHandler = new VerifyHandler();
            bRet = verifyHandler.VerifySignature(fileBytes, Signature, psPublicKey);
        } catch (Exception ex) {
            ProjectData.SetProjectError(ex);
            throw new Exception("Error loading File: " + psBasePath + RelativeFilename);
        }

        return bRet;
    }
}
}
