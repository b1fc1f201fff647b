using System;
using System.IO;

namespace NordaRa.Licensing
{
    /// <summary>
    /// How app signatures are written into signature lists.
    /// </summary>
    public static class SignatureListFormat
    {
        /// <summary>
        /// The signature as plain Base64 without whitespace or line breaks, and whether that differs from the
        /// given text. A signature that is empty or no Base64 throws.
        /// </summary>
        public static (string Signature, bool Changed) NormalizeSignature(string signature)
        {
            if (string.IsNullOrWhiteSpace(signature))
            {
                throw new InvalidDataException("Die App-Signatur ist leer.");
            }

            string normalized;
            try
            {
                normalized = Convert.ToBase64String(Convert.FromBase64String(signature));
            }
            catch (FormatException ex)
            {
                throw new InvalidDataException("Die App-Signatur ist kein Base64-Text.", ex);
            }
            return (normalized, !string.Equals(normalized, signature, StringComparison.Ordinal));
        }
    }
}
