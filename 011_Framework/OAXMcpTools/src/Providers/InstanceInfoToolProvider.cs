using System.Collections.Generic;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Which instance this is, what it is doing and whether a project is released.
    /// </summary>
    public sealed class InstanceInfoToolProvider : OaxProviderBase
    {
        public InstanceInfoToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_get_instance",
                Description = "Describes this openAnalyzerX instance: version, language, open project, whether the project is released for AI access, what the program is doing right now (idle, running, reloading) and the signs of a running execution.",
                RequiresPairing = false,
                Run = async (call, ct) =>
                {
                    var info = await Context.GetInstanceInfoAsync(ct).ConfigureAwait(false);
                    var activity = Context.GetActivity(out var reason);

                    return new
                    {
                        instance = info,
                        activity,
                        activityHint = reason,
                        run = Context.GetRunSigns()
                    };
                }
            }
        };
    }
}
