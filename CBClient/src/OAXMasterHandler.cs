/*
 * Master handler whose forwarded calls all use this one constant group string.
 */
namespace CBClient
{
    public class OAXMasterHandler : BaseMasterHandler
    {
        protected override string LicenseGroupName
        {
            get
            {
                return "dorvitec_openanalyzerx";
            }
        }
    }
}
