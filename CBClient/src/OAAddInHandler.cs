/*
 * Add-in handler whose license group names take the form oa_vollversion_addins_<binding>.
 */
namespace CBClient
{
    public class OAAddInHandler : BaseSlaveHandler
    {
        protected override string ParentLicenseGroupName => "oa_vollversion";
        protected override SubType ProductType => SubType.AddIn;


    }
}
