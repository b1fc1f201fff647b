/*
 * Add-in handler on the slave base, with a constant parent license group string and the AddIn
 * subtype.
 */
namespace CBClient
{
    public class AMAddInHandler : BaseSlaveHandler
    {
        protected override string ParentLicenseGroupName
        {
            get
            {
                return "dorvitec_auditmanager";
            }
        }
        protected override SubType ProductType
        {
            get
            {
                return SubType.AddIn;
            }
        }
    }
}
