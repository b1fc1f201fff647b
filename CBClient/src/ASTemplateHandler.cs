/*
 * Template handler on the slave base, with a constant parent license group string and the Template
 * subtype.
 */
namespace CBClient
{
    public class ASTemplateHandler : BaseSlaveHandler
    {
        protected override string ParentLicenseGroupName
        {
            get
            {
                return "dorvitec_auditservice";
            }
        }
        protected override SubType ProductType
        {
            get
            {
                return SubType.Template;
            }
        }
    }
}
