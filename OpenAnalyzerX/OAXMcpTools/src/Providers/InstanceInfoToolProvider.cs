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
                    var run = Context.GetRunSigns();

                    // The running node is named only to a paired session while node names are released;
                    // during a run the project may not be readable at all, which counts as not released.
                    if (run.CurrentStepName is not null
                        && (!Context.IsSessionUnlocked(call.SessionId) || !await NodeNamesReleasedAsync(ct).ConfigureAwait(false)))
                    {
                        run = run with { CurrentStepName = null };
                    }

                    return new
                    {
                        instance = info,
                        activity,
                        activityHint = reason,
                        run
                    };
                }
            }
        };

        private async System.Threading.Tasks.Task<bool> NodeNamesReleasedAsync(System.Threading.CancellationToken ct)
        {
            if (!Context.IsServed(OaxDataClass.Structure) || !Context.GetConsentState(OaxDataClass.Structure).IsReleased)
            {
                return false;
            }

            try
            {
                return await Context.BuildFromProjectAsync(access => access.Has(OaxReleaseLevel.NodeNames), ct).ConfigureAwait(false);
            }
            catch (System.Exception ex) when (ex is OaxUnavailableException or System.TimeoutException)
            {
                return false;
            }
        }
    }
}
