using System;

namespace NordaRa.Licensing
{
    /// <summary>
    /// One app of a legacy list: its global ID, version, vendor key Guid and (normalized) app signature.
    /// </summary>
    public sealed record AppSignatureEntry(string GlobalId, string Version, Guid VendorGuid, string Signature);
}
