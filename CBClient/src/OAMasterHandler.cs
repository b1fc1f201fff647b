/*
 * Master handler whose forwarded calls all use this one constant group string.
 */
namespace CBClient
{
    public class OAMasterHandler : BaseMasterHandler
    {
        protected override string LicenseGroupName
        {
            get
            {
                return "oa_vollversion";
            }
        }
    }
}
