/*
 * Offers three tools around the session: pairing with a pin, reading the pairing state and
 * run-through notices, and closing the current auto-approve package. Pairing and reading set
 * RequiresPairing to false so they can be called before a pin is accepted; closing leaves it at
 * its default. Pairing takes one of two paths. Without a pin the user is prompted in the client;
 * with a pin it is checked directly. Both answers add the pairing state and, unless unlocked,
 * where the pin is shown.
 */
using System.Collections.Generic;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// Pairing the session with the instance (the pin) and the notices of the run-through mode.
    /// </summary>
    public sealed class SessionToolProvider : OaxProviderBase
    {
        public SessionToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_pair_session",
                Description = "Pairs this session with openAnalyzerX. Without a pin the user is asked for it in your client; with the pin the user told you it is checked directly. Wrong pins are counted: after 5 the instance locks until the user issues a new pin.",
                InputSchema = OaxSchema.Object(OaxSchema.Text("pin", "The 5-digit pin shown in openAnalyzerX, if the user told it to you.")),
                RequiresPairing = false,
                Run = async (call, ct) =>
                {
                    // Because of the trim, a pin of only spaces takes the prompt path.
                    var pin = call.String("pin")?.Trim();

                    if (string.IsNullOrEmpty(pin))
                    {
                        var prompted = await Context.TryPairSessionByPromptAsync(call.SessionId, ct).ConfigureAwait(false);

                        // attemptsLeft is reported only when the prompt failed and stays null
                        // otherwise.
                        return new
                        {
                            state = prompted.State,
                            attemptsLeft = prompted.State == OaxPinPromptState.Failed ? prompted.AttemptsLeft : (int?)null,
                            pairing = Context.DescribePairingState(call.SessionId),
                            hint = prompted.State == OaxPinPromptState.Unlocked ? null : Context.DescribePinLocation()
                        };
                    }

                    // On this path attemptsLeft is reported for every status.
                    var result = Context.TryUnlockSession(call.SessionId, pin);

                    return new
                    {
                        state = result.Status,
                        attemptsLeft = result.AttemptsLeft,
                        pairing = Context.DescribePairingState(call.SessionId),
                        hint = result.Status == OaxUnlockStatus.Unlocked ? null : Context.DescribePinLocation()
                    };
                }
            },
            new OaxTool
            {
                Name = "oax_get_session",
                Description = "Tells whether this session is paired, where the user finds the pin, and whether the auto-approve mode ended since your last call.",
                RequiresPairing = false,
                Run = (call, ct) =>
                {
                    // A null notice leaves runThroughEnded null; otherwise its message and hint
                    // are joined with one space.
                    var ended = Context.TakeRunThroughEndNotice(call.SessionId);

                    // The work is synchronous, so the answer is wrapped in a completed task.
                    return System.Threading.Tasks.Task.FromResult<object>(new
                    {
                        pairing = Context.DescribePairingState(call.SessionId),
                        pinLocation = Context.DescribePinLocation(),
                        runThroughEnded = ended is null ? null : ended.Message + " " + ended.Hint,
                        runEnded = Context.TakeRunThroughRunEndNotice(call.SessionId)
                    });
                }
            },
            new OaxTool
            {
                Name = "oax_close_run_through_package",
                Description = "Ends the current auto-approve package early, for instance when you finished a block of work; your next step that needs an approval asks the user for the next package.",
                ReadOnly = false,
                Run = (call, ct) =>
                {
                    // The outcome and the end notice from the out parameter are returned together.
                    var outcome = Context.CloseRunThroughPackage(call.SessionId, out var endNotice);

                    return System.Threading.Tasks.Task.FromResult<object>(new { outcome, endNotice });
                }
            }
        };
    }
}
