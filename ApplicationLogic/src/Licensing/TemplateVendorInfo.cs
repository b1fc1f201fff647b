using System;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// Vendor of an app template: the Guid of the vendor key that signs the app's template licences
    /// (its certificate, *.vCert, must be present to validate them) and the vendor's name.
    /// </summary>
    [Serializable]
    public class TemplateVendorInfo
    {
        public Guid VendorGuid { get; set; }

        public string CompanyName { get; set; }

        public TemplateVendorInfo()
        {
        }

        public TemplateVendorInfo(Guid vendorGuid, string companyName)
        {
            VendorGuid = vendorGuid;
            CompanyName = companyName;
        }
    }
}
