using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dorlaVik;

namespace NordaRa.Licensing
{
    /// <summary>
    /// Writes a legacy list (*.leg): UTF-8 text in the sections [Meta] ("Key=Value" lines), [Apps] (one app per
    /// line: global ID, version, vendor key Guid, signature; tab separated), [Key] (name and Guid of the signing
    /// vendor key) and [Signature]. The signature (dorlaVik VendorKey.CreateSignature of the loaded master key) is
    /// over the text before the "[Signature]" line and verifies with the public key of the registered vendor
    /// certificate of that Guid. No key is made here; the master key is a vendor key file the user loads.
    /// </summary>
    public static class LegacyListWriter
    {
        private const string NewLine = "\r\n";

        /// <summary>
        /// Loads a vendor master key file (dorlaVik VendorKey with its private key). A key that is not registered
        /// or holds no private key is refused (throws); name names the file in the messages.
        /// </summary>
        public static VendorKey LoadMasterKey(string path, string name, Func<VendorKey, bool> isRegistered)
        {
            VendorKey key;
            try
            {
                key = VendorKey.Load(path);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException($"Der Herstellerschlüssel '{name}' kann nicht gelesen werden.", ex);
            }

            if (key == null || isRegistered == null || !isRegistered(key))
            {
                throw new InvalidDataException($"'{name}' ist kein registrierter Herstellerschlüssel (kein passendes Herstellerzertifikat geladen).");
            }
            if (string.IsNullOrWhiteSpace(key.PrivateKey))
            {
                throw new InvalidDataException($"Der Herstellerschlüssel '{name}' enthält keinen privaten Schlüssel.");
            }
            return key;
        }

        /// <summary>
        /// Throws when the target is empty, is a folder or its folder does not exist.
        /// </summary>
        public static void CheckTarget(string target)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                throw new ArgumentException("Es ist keine Zieldatei angegeben.", nameof(target));
            }

            string path = Path.GetFullPath(target);
            if (Directory.Exists(path))
            {
                throw new IOException($"Die Zieldatei '{target}' ist ein Verzeichnis.");
            }

            string folder = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException($"Das Verzeichnis '{folder}' der Zieldatei existiert nicht.");
            }
        }

        /// <summary>
        /// The name of the key as the list gives it: the key file's name without extension, else the key's Guid.
        /// </summary>
        public static string KeyNameOf(string path, VendorKey key)
        {
            string name = string.IsNullOrWhiteSpace(path) ? null : Path.GetFileNameWithoutExtension(path);
            return string.IsNullOrWhiteSpace(name) ? key.Guid.ToString("D") : name;
        }

        /// <summary>
        /// Writes the signed list to target. The master key must be one of legacyKeys (same Guid and public key),
        /// and its signature must verify with that registered public key; otherwise nothing is written.
        /// </summary>
        public static void Write(string target, IEnumerable<AppSignatureEntry> entries, IReadOnlyDictionary<Guid, VendorKey> legacyKeys,
            VendorKey masterKey, string keyName, LegacyListMeta meta)
        {
            ArgumentNullException.ThrowIfNull(masterKey);
            if (legacyKeys == null || !legacyKeys.TryGetValue(masterKey.Guid, out VendorKey cert)
                || !string.Equals(cert.PublicKey, masterKey.PublicKey, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"Der Herstellerschlüssel {masterKey.Guid:D} ist nicht registriert.");
            }

            var text = new StringBuilder();
            text.Append("[Meta]").Append(NewLine);
            foreach (KeyValuePair<string, string> item in meta.Items)
            {
                text.Append(item.Key).Append('=').Append(item.Value).Append(NewLine);
            }

            text.Append("[Apps]").Append(NewLine);
            foreach (AppSignatureEntry entry in entries)
            {
                text.Append(Field(entry.GlobalId)).Append('\t')
                    .Append(Field(entry.Version)).Append('\t')
                    .Append(entry.VendorGuid.ToString("D")).Append('\t')
                    .Append(Field(entry.Signature)).Append(NewLine);
            }

            text.Append("[Key]").Append(NewLine);
            text.Append("Name=").Append(Field(keyName)).Append(NewLine);
            text.Append("Guid=").Append(masterKey.Guid.ToString("D")).Append(NewLine);

            string body = text.ToString();
            string signature = masterKey.CreateSignature(body);

            // A private key that does not belong to the registered public key gives a list nobody can verify.
            if (!cert.VerifySignature(body, signature))
            {
                throw new InvalidOperationException($"Der private Schlüssel gehört nicht zum registrierten Herstellerschlüssel {masterKey.Guid:D}; die Liste wurde nicht geschrieben.");
            }

            File.WriteAllText(target, body + "[Signature]" + NewLine + signature + NewLine, new UTF8Encoding(false));
        }

        /// <summary>
        /// A value of an [Apps] or [Key] line; tabs and line breaks would split the line, so they throw.
        /// </summary>
        private static string Field(string value)
        {
            if (value != null && value.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
            {
                throw new InvalidDataException($"Der Wert '{value}' enthält Tabulator oder Zeilenumbruch und kann nicht in die Legacy-Liste geschrieben werden.");
            }
            return value ?? string.Empty;
        }
    }
}
