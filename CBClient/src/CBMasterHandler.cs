/*
 * Master handler whose forwarded calls all use this one constant group string.
 */
namespace CBClient
{
    public class CBMasterHandler : BaseMasterHandler
    {
        protected override string LicenseGroupName
        {
            get
            {
                return "dorvitec_contentbroker";
            }
        }
    }
}
