/*
 * Template handler whose binding queries use license group names of the form
 * oa_vollversion_templates_<binding>.
 */
namespace CBClient
{
     public class OATemplateHandler : BaseSlaveHandler
    {
        protected override string ParentLicenseGroupName => "oa_vollversion";
        protected override SubType ProductType => SubType.Template;
         
    }
}
