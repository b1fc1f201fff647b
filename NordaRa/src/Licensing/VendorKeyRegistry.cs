using System;
using System.Collections.Generic;
using dorlaVik;
using NordaRa.Customizing;

namespace NordaRa.Licensing
{
    /// <summary>
    /// The registered vendor keys: the vendor certificates (*.vCert) the program accepted at its start
    /// (ApplicationLogic's TemplateLicenseHandler registers them), each signed by the program's maker.
    /// A vendor key is registered when its Guid and public key are those of such a certificate; a key
    /// made outside the vendor has neither a certificate of the maker nor the private key of one.
    /// </summary>
    public static class VendorKeyRegistry
    {
        private static readonly object _lock = new object();
        private static Dictionary<Guid, VendorKey> _certificates = new Dictionary<Guid, VendorKey>();

        /// <summary>
        /// The registered vendor certificates (public keys only) by vendor key Guid: the keys a legacy list
        /// may be signed with and is checked against.
        /// </summary>
        public static IReadOnlyDictionary<Guid, VendorKey> LegacyKeys
        {
            get
            {
                lock (_lock)
                {
                    return new Dictionary<Guid, VendorKey>(_certificates);
                }
            }
        }

        /// <summary>
        /// Replaces the registered certificates by the given ones; only those that verify with the program
        /// maker's public key (DLLCustomPart.PublicVendorKey) are taken.
        /// </summary>
        public static void Register(IEnumerable<VendorKey> certificates)
        {
            var accepted = new Dictionary<Guid, VendorKey>();
            foreach (VendorKey cert in certificates ?? Array.Empty<VendorKey>())
            {
                if (cert != null && cert.Guid != Guid.Empty && !string.IsNullOrWhiteSpace(cert.PublicKey)
                    && cert.VerifyCertificate(DLLCustomPart.PublicVendorKey))
                {
                    accepted[cert.Guid] = cert;
                }
            }
            lock (_lock)
            {
                _certificates = accepted;
            }
        }

        /// <summary>
        /// True when a registered certificate has the key's Guid and the same public key.
        /// </summary>
        public static bool IsRegisteredVendorKey(VendorKey key)
        {
            if (key == null || string.IsNullOrWhiteSpace(key.PublicKey))
            {
                return false;
            }
            lock (_lock)
            {
                return _certificates.TryGetValue(key.Guid, out VendorKey cert)
                    && string.Equals(cert.PublicKey, key.PublicKey, StringComparison.Ordinal);
            }
        }
    }
}
