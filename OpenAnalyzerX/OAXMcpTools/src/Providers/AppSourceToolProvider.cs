/*
 * Offers three tools about apps that the store did not sign: listing them per node, marking one as
 * reviewed after approval, and reading an app's scripts in fixed-size stretches. All three first
 * require the Structure class to be released and the program to be idle. A read starts with a call
 * without contentHash, which hashes all scripts, asks the user, registers the read in the context
 * under the session and the hash, and returns the first stretch with the list of all stretches.
 * Later calls must echo that hash and name a listed file and offset, and the context must still
 * hand out that stretch. The scripts and the hash are rebuilt on every call, so a source change
 * between calls breaks the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The custom apps of the project and, for a developer with a key and the rights on the app, the
    /// source of an app - after the user approved the read, in stretches that can each be read once.
    /// </summary>
    public sealed class AppSourceToolProvider : OaxProviderBase
    {
        /// <summary>
        /// Stretch size in UTF-16 characters, since stretches are cut with Substring; for example,
        /// a 40000-character script gives offsets 0, 16000 and 32000, and the last stretch has 8000
        /// characters.
        /// </summary>
        private const int StretchLength = 16000;

        public AppSourceToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_find_custom_apps",
                Description = "Lists the custom apps (apps not signed by the app store) used in the open project: the app, the nodes that use it, why it is not signed, whether it can be exported and whether it can be marked as reviewed.",
                DataClass = OaxDataClass.Structure,
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    // The custom apps are found outside the project access; only their mapping to
                    // ids and names happens inside it.
                    var findings = Context.FindCustomApps();

                    // The answer is built inside a project access, so node and app ids come from
                    // its scope, and app names are given only when the access holds the AppTexts
                    // level (otherwise null).
                    return await Context.BuildFromProjectAsync(access => (object)new
                    {
                        // This is the same state that ReadAppSourceAsync checks, so a caller can
                        // see beforehand whether a source read would be served.
                        sourceState = Context.GetAppSourceState(),
                        apps = findings.Select(found => new
                        {
                            appId = access.Ids.AppId(found.App?.GlobalID),
                            name = access.Has(OaxReleaseLevel.AppTexts) ? found.App?.GetLocalizedAppDisplayName(true) : null,
                            version = found.App?.VersionString,
                            errorCode = found.ErrorCode,
                            exportable = found.Exportable,
                            nodes = found.Nodes?.Select(node => new
                            {
                                nodeId = access.Ids.NodeId(node),
                                reviewable = Context.IsReviewableCustomApp(node)
                            }).ToList()
                        }).ToList()
                    }, ct).ConfigureAwait(false);
                }
            },
            new OaxTool
            {
                Name = "oax_mark_custom_app_reviewed",
                Description = "Marks the custom app of a node as reviewed, after the user approved it.",
                DataClass = OaxDataClass.Structure,
                ReadOnly = false,
                InputSchema = OaxSchema.Object(OaxSchema.Text("nodeId", "The app node whose custom app was reviewed.", required: true)),
                Run = async (call, ct) =>
                {
                    RequireReleased(OaxDataClass.Structure);
                    RequireIdle();

                    var nodeId = call.RequiredString("nodeId");

                    // The node is checked before the user is asked, so no question is raised for a
                    // node that cannot be marked; the true value only serves the expression and is
                    // discarded.
                    await Context.BuildFromProjectAsync(access =>
                        access.Ids.Node(nodeId) is AppNodeHandler node && Context.IsReviewableCustomApp(node)
                            ? true
                            : throw new OaxArgumentException("This node holds no custom app that can be marked as reviewed."), ct).ConfigureAwait(false);

                    // The approval subject counts one node, and the base method runs the mutation
                    // only when the answer is Approved.
                    return await ApprovedChangeAsync(call,
                        new OaxApprovalSubject(OaxApprovalKind.MarkCustomAppReviewed, MarkNodeCount: 1),
                        nodeId,
                        mutation =>
                        {
                            // The node is looked up again through the mutation's own access
                            // instead of reusing the handler of the earlier, separate check.
                            Context.MarkCustomAppReviewed((AppNodeHandler)mutation.Access.Ids.Node(nodeId), "MCP");
                            return new { applied = true, nodeId };
                        }, ct).ConfigureAwait(false);
                }
            },
            new OaxTool
            {
                Name = "oax_read_app_source",
                Description = "Reads the scripts of the app of a node. Only for a developer with a key who has the rights on the app, and only after the user approved the read. The first call (without contentHash) asks and returns the first stretch and the list of all stretches; fetch each further stretch once with contentHash, file and offset.",
                DataClass = OaxDataClass.Structure,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("nodeId", "The app node.", required: true),
                    OaxSchema.Text("contentHash", "The hash the first call returned."),
                    OaxSchema.Text("file", "The script of the stretch."),
                    OaxSchema.Number("offset", "The offset of the stretch.")),
                Run = ReadAppSourceAsync
            }
        };

        /// <summary>
        /// Handles both the opening call (no contentHash: ask, register, return the first stretch)
        /// and each continuation call (check the hash and stretch, then take the stretch once from
        /// the context).
        /// </summary>
        private async Task<object> ReadAppSourceAsync(OaxToolCall call, CancellationToken ct)
        {
            RequireReleased(OaxDataClass.Structure);
            RequireIdle();

            var state = Context.GetAppSourceState();

            // MfaRequired gets the message about signing in with a key; any other state that is
            // not Served gets the developer-mode message.
            if (state != OaxAppSourceState.Served)
            {
                throw new OaxUnavailableException(
                    state == OaxAppSourceState.MfaRequired
                        ? "App source is served only to a developer who signed in with a key."
                        : "App source is served only in developer mode.",
                    "Tell the user; do not ask them to change the mode for you.");
            }

            var nodeId = call.RequiredString("nodeId");

            // Inside the access, the node must be an app node whose source the user may read; the
            // scripts are copied into a list of name and text pairs for use after the access ends.
            var scripts = await Context.BuildFromProjectAsync(access =>
            {
                var app = (access.Ids.Node(nodeId) as AppNodeHandler)?.App
                    ?? throw new OaxArgumentException("Only app nodes have source.");

                if (!Context.MayReadAppSource(app))
                {
                    throw new OaxArgumentException("You may not read the source of this app: the user lacks the edit or take-over rights on it.");
                }

                return app.GetScriptSources().Select(script => (Name: script.Name, Text: script.Source)).ToList();
            }, ct).ConfigureAwait(false);

            // SHA-256 over the UTF-8 bytes of all names and texts, joined by NUL characters and
            // written as lowercase hex; for example, scripts ("a","x") and ("b","y") hash the
            // string a\0x\0b\0y, so any change of a name, text, order or count gives a new hash.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
                string.Join("\0", scripts.Select(script => script.Name + "\0" + script.Text))))).ToLowerInvariant();

            // Each script gets ceil(length / 16000) stretches, but at least one; for example,
            // 16001 characters give (16001 + 15999) / 16000 = 2 stretches at offsets 0 and 16000,
            // and an empty script gets one stretch at offset 0.
            var stretches = scripts
                .SelectMany(script => Enumerable.Range(0, Math.Max(1, (script.Text.Length + StretchLength - 1) / StretchLength))
                    .Select(part => (File: script.Name, Offset: part * StretchLength)))
                .ToList();

            var contentHash = call.String("contentHash");

            // Without a hash, this is the start of a new read, and the user is asked again.
            if (string.IsNullOrEmpty(contentHash))
            {
                // The question tells the user only the number of scripts and their total length,
                // not their text.
                var approval = await Context.AskForApprovalAsync(call.SessionId,
                    new OaxApprovalSubject(OaxApprovalKind.ReadAppSource,
                        SourceScriptCount: scripts.Count,
                        SourceLength: scripts.Sum(script => script.Text.Length)),
                    access => access.Ids.Node(nodeId), ct).ConfigureAwait(false);

                if (approval != OaxApprovalState.Approved)
                {
                    return NotApproved(approval);
                }

                // The read is registered with its hash and stretch count before the first stretch
                // is taken from it.
                Context.BeginAppSourceRead(call.SessionId, hash, stretches.Count);

                // With no scripts, or when the context refuses the first stretch, the hash is
                // returned with an empty stretch list and no text.
                if (stretches.Count == 0 || !Context.TryTakeAppSourceStretch(call.SessionId, hash, stretches[0].File, 0))
                {
                    return new { contentHash = hash, stretches = Array.Empty<object>() };
                }

                // The list includes the first stretch, which is served right here; the caller
                // fetches the others with the returned hash.
                return new
                {
                    contentHash = hash,
                    stretches = stretches.Select(stretch => new { file = stretch.File, offset = stretch.Offset }),
                    file = stretches[0].File,
                    offset = 0,
                    text = Stretch(scripts, stretches[0].File, 0)
                };
            }

            var file = call.RequiredString("file");
            // A missing offset counts as 0, the first stretch of the file.
            var offset = call.Int("offset", 0);

            // The checks run in order and short-circuit: the echoed hash must equal the freshly
            // computed one, and the pair must be a listed stretch (an offset such as 100 is
            // refused). Only then is the stretch taken from the context, so a refused request
            // never uses up a stretch.
            if (!string.Equals(contentHash, hash, StringComparison.Ordinal)
                || !stretches.Contains((file, offset))
                || !Context.TryTakeAppSourceStretch(call.SessionId, contentHash, file, offset))
            {
                throw new OaxArgumentException("This stretch is not part of an approved read (the read expired, the source changed, or it was read already). Start again without contentHash; the user is asked again.");
            }

            return new { contentHash, file, offset, text = Stretch(scripts, file, offset) };
        }

        private static string Stretch(List<(string Name, string Text)> scripts, string file, int offset)
        {
            // Names are compared ordinally; when two scripts share a name, the first one's text is
            // served.
            var text = scripts.First(script => script.Name == file).Text;
            // An offset at or past the end yields an empty string, which is what an empty script's
            // only stretch returns; otherwise at most StretchLength characters are returned.
            return offset >= text.Length ? string.Empty : text.Substring(offset, Math.Min(StretchLength, text.Length - offset));
        }
    }
}
