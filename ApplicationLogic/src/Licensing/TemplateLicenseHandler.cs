using System;
using System.Collections.Generic;
using System.IO;
using ApplicationLogic.Apps;
using dorlaVik;
using NordaRa.Customizing;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// Template (app) licences: vendor certificates (*.vCert, public vendor keys signed by the program's maker) from the
    /// certificate folder, template licence files (*.oatlx, dorlaVik licence files signed by a vendor) from the licence
    /// folder, and the developer's own vendor key. Only verifies; nothing is signed here.
    /// An app with a LicenseBinding may only run when a valid licence of its vendor holds a licence key of that name.
    /// </summary>
    public class TemplateLicenseHandler
    {
        public const string VendorCertificateExtension = ".vCert";
        private const string ExpiryDateKey = "License.ExpiryDate";
        private static readonly DateTime NoExpiry = new DateTime(1900, 1, 1);

        private static readonly NLog.Logger _Logger = NLog.LogManager.GetLogger("OA");
        private readonly Application _application;

        /// <summary>
        /// Vendor certificates by vendor key Guid.
        /// </summary>
        public Dictionary<Guid, VendorKey> VendorCertificates { get; private set; } = new Dictionary<Guid, VendorKey>();

        /// <summary>
        /// Licence keys of all valid template licences.
        /// </summary>
        public List<LicenseKey> LicenseKey { get; private set; } = new List<LicenseKey>();

        /// <summary>
        /// Valid template licences with their file paths.
        /// </summary>
        public Dictionary<string, LicenseFile> Licenses { get; private set; } = new Dictionary<string, LicenseFile>();

        /// <summary>
        /// Rejected template licence files and why.
        /// </summary>
        public Dictionary<string, TemplateLicenseError> LicenseErrors { get; private set; } = new Dictionary<string, TemplateLicenseError>();

        /// <summary>
        /// Developer's vendor key (null if none loaded).
        /// </summary>
        public VendorKey VendorKeyContainer { get; private set; }

        public TemplateLicenseHandler(Application application, string vendorKeyFile, string templateLicenseDir, string vendorCertDir)
        {
            _application = application;
            LoadVendorCertificates(vendorCertDir);
            // the accepted certificates are the registered vendor keys (e.g. for signing customer legacy lists)
            NordaRa.Licensing.VendorKeyRegistry.Register(VendorCertificates.Values);
            LoadVendorKey(vendorKeyFile);
            LoadLicenses(templateLicenseDir);
        }

        private void LoadVendorCertificates(string vendorCertDir)
        {
            if (string.IsNullOrWhiteSpace(vendorCertDir) || !Directory.Exists(vendorCertDir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(vendorCertDir, "*" + VendorCertificateExtension))
            {
                try
                {
                    VendorKey cert = VendorKey.Load(file);
                    // Trusted only when the program's maker signed it (the key the program licence is checked with).
                    if (cert != null && cert.Guid != Guid.Empty && !string.IsNullOrWhiteSpace(cert.PublicKey)
                        && cert.VerifyCertificate(DLLCustomPart.PublicVendorKey))
                    {
                        VendorCertificates[cert.Guid] = cert;
                    }
                    else
                    {
                        _Logger.Error($"Vendor certificate '{file}' is incomplete or not signed by the program's maker and was skipped.");
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Vendor certificate '{file}' could not be loaded: {ex.Message}");
                }
            }
        }

        private void LoadLicenses(string templateLicenseDir)
        {
            if (string.IsNullOrWhiteSpace(templateLicenseDir) || !Directory.Exists(templateLicenseDir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(templateLicenseDir, "*" + Application.TemplateLicenseFileExtension))
            {
                LicenseFile license = null;
                TemplateLicenseError error;
                try
                {
                    license = LicenseFile.Load(file);
                    error = CheckLicense(license);
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Template licence '{file}' could not be loaded: {ex.Message}");
                    error = TemplateLicenseError.InvalidSignature;
                }

                if (error == TemplateLicenseError.None)
                {
                    Licenses[file] = license;
                    LicenseKey.AddRange(license.LicenseKeys);
                }
                else
                {
                    LicenseErrors[file] = error;
                }
            }
        }

        /// <summary>
        /// Checks a template licence: signed by a known vendor certificate, not expired, bindings (user) met.
        /// </summary>
        public TemplateLicenseError CheckLicense(LicenseFile license)
        {
            TemplateLicenseError error = TemplateLicenseError.None;
            if (license == null)
            {
                return TemplateLicenseError.InvalidSignature;
            }

            if (!VendorCertificates.TryGetValue(license.VendorKeyGuid, out VendorKey cert) || !VerifySignature(license, cert))
            {
                error |= TemplateLicenseError.InvalidSignature;
            }

            if (IsExpired(license.GetLicenseKey(ExpiryDateKey)))
            {
                error |= TemplateLicenseError.Expired;
            }

            bool bindingsOk;
            try
            {
                bindingsOk = license.CheckBindings();
            }
            catch
            {
                bindingsOk = false;
            }
            if (!bindingsOk)
            {
                error |= TemplateLicenseError.UsernameNotFound;
            }
            return error;
        }

        private static bool VerifySignature(LicenseFile license, VendorKey cert)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(license.Signature) && license.VerifySignature(cert);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A date key lies in the past (1900-01-01 means no expiry); a boolean key is false.
        /// </summary>
        private static bool IsExpired(LicenseKey key)
        {
            if (key is LicenseKeyDateTime dateKey)
            {
                return dateKey.TypedValue != NoExpiry && dateKey.TypedValue < DateTime.Now;
            }
            if (key is LicenseKeyBoolean boolKey)
            {
                return !boolKey.TypedValue;
            }
            return false;
        }

        /// <summary>
        /// Loads the developer's vendor key; none (null) when the file is missing or unreadable.
        /// </summary>
        public void LoadVendorKey(string vendorKeyFile)
        {
            VendorKeyContainer = null;
            if (string.IsNullOrWhiteSpace(vendorKeyFile) || !File.Exists(vendorKeyFile))
            {
                return;
            }
            try
            {
                VendorKeyContainer = VendorKey.Load(vendorKeyFile);
            }
            catch (Exception ex)
            {
                _Logger.Error($"Vendor key '{vendorKeyFile}' could not be loaded: {ex.Message}");
                VendorKeyContainer = null;
            }
        }

        private static Guid GetVendorGuid(BaseApp app)
        {
            return app?.VendorInfo?.VendorGuid ?? Guid.Empty;
        }

        /// <summary>
        /// True when the app needs no template licence (no LicenseBinding) or a valid licence of the app's vendor
        /// holds a licence key named like the binding that is not expired.
        /// </summary>
        public bool HasExecuteRights(BaseApp app)
        {
            if (app == null || string.IsNullOrWhiteSpace(app.LicenseBinding))
            {
                return true;
            }

            Guid vendor = GetVendorGuid(app);
            if (vendor == Guid.Empty || !VendorCertificates.ContainsKey(vendor))
            {
                return false;
            }

            foreach (LicenseFile license in Licenses.Values)
            {
                if (license.VendorKeyGuid != vendor)
                {
                    continue;
                }
                LicenseKey key = license.GetLicenseKey(app.LicenseBinding.Trim());
                if (key != null && !IsExpired(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Apps without vendor may be edited by developers (or in maintenance mode); apps of a vendor only with that
        /// vendor's own key loaded.
        /// </summary>
        public bool HasEditRights(BaseApp app, bool isDeveloper, bool isMaintenance = false)
        {
            if (app == null)
            {
                return true;
            }
            if (!isDeveloper && !isMaintenance)
            {
                return false;
            }
            Guid vendor = GetVendorGuid(app);
            if (vendor == Guid.Empty)
            {
                return true;
            }
            return VendorKeyContainer != null && VendorKeyContainer.Guid == vendor;
        }

        /// <summary>
        /// A developer with a vendor key may take over (make his own) an app that is not bound to a template licence.
        /// </summary>
        public bool HasTakeOverRights(BaseApp app, bool isDeveloper)
        {
            if (app == null)
            {
                return false;
            }
            return isDeveloper && VendorKeyContainer != null && string.IsNullOrWhiteSpace(app.LicenseBinding);
        }
    }
}
