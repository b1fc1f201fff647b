/*
 * Template handler under a different parent, with license group names of the form
 * hfp_openanalyzerx_templates_<binding>.
 */
namespace CBClient
{
    public class OAXTemplateHandler : BaseSlaveHandler
    {
        protected override string ParentLicenseGroupName => "hfp_openanalyzerx";
        protected override SubType ProductType => SubType.Template;
    }
}
