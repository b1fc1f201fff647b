using System.Collections.Generic;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The files of the resource pool (test data and the user's own base folders as released).
    /// </summary>
    public sealed class ResourcePoolToolProvider : OaxProviderBase
    {
        public ResourcePoolToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_get_resource_pool",
                Description = "Lists the base folders and files of the resource pool. The user's own base folders are listed only while the resource pool level is released; the answer says whether some were withheld and which switch releases them.",
                DataClass = OaxDataClass.Resources,
                Run = async (call, ct) => await Context.GetResourcePoolAsync(ct).ConfigureAwait(false)
            }
        };
    }
}
