/*
 * Serves the curated app documentation through two tools that need no pairing: one lists every
 * documented profile with its current app id, and the other returns the main or extension text of
 * one app together with a version comparison. Both tools fetch the library through Library()
 * first, so a missing library fails the call before any app store or id work is done. The listing
 * gets its ids from the base AppIdsAsync. The text tool does the same two steps itself, because it
 * also needs the store snapshot to find the installed app.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The curated documentation of the apps: their effect profiles and texts.
    /// </summary>
    public sealed class AppDocsToolProvider : OaxProviderBase
    {
        public AppDocsToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        /// <summary>
        /// The property is expression-bodied, so each read builds a new array of tools and new
        /// delegates.
        /// </summary>
        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_list_app_docs",
                Description = "Lists the documented apps with their effect profiles (role, row and column effect, scope, operation, produced results, extensions) and the document format that explains the profile vocabulary.",
                DataClass = OaxDataClass.AppDocumentation,
                RequiresPairing = false,
                Run = async (call, ct) =>
                {
                    // Taken first so that a missing library throws before the store snapshot is
                    // awaited.
                    var library = Library();
                    var ids = await AppIdsAsync(ct).ConfigureAwait(false);

                    return new
                    {
                        docVersion = library.DocVersion,
                        docFormat = library.DocFormat,
                        apps = library.Profiles.Select(profile => new { appId = ids.AppId(profile.GlobalId), profile })
                    };
                }
            },
            new OaxTool
            {
                Name = "oax_get_app_doc",
                Description = "Returns the documentation text of one app, or of one of its extensions (katalog, verfahren, diagnose, fachregeln), and whether it matches the installed version.",
                DataClass = OaxDataClass.AppDocumentation,
                RequiresPairing = false,
                InputSchema = OaxSchema.Object(
                    OaxSchema.Text("appId", "The app id from oax_list_app_docs, oax_get_catalogue or oax_find_apps.", required: true),
                    OaxSchema.Text("extension", "An extension the app's profile declares; leave it out for the main text.")),
                Run = async (call, ct) =>
                {
                    var library = Library();
                    // The snapshot is awaited before the id scope is created, as in AppIdsAsync,
                    // because the app register is built from it; the snapshot is also searched
                    // below for the installed app.
                    var apps = await Context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);
                    var ids = Context.IdHashes.CreateScope(Context.IdHashes.Nodes);
                    var appId = call.RequiredString("appId");

                    // An unknown or outdated id fails here, and the message names the tools that
                    // give current ids.
                    if (!ids.TryGetAppGlobalId(appId, out var globalId))
                    {
                        throw new OaxArgumentException($"There is no app '{appId}'. Get current ids from oax_list_app_docs, oax_get_catalogue or oax_find_apps.");
                    }

                    var extension = call.String("extension");
                    // A null result covers both a missing main text and a missing extension; the
                    // message is chosen by whether an extension was given, with null or empty
                    // counting as the main text.
                    var text = library.TryGetText(globalId, extension)
                        ?? throw new OaxArgumentException(string.IsNullOrEmpty(extension)
                            ? "This app has no curated documentation."
                            : $"This app has no extension '{extension}'.");

                    // Null entries in the snapshot are skipped by the null-conditional access, and
                    // the global id is compared ignoring case; this is null when the app is not
                    // installed.
                    var installed = apps.FirstOrDefault(app => string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase));
                    // A missing installed version is passed on as null; when there is no curated
                    // entry, versionMatches falls back to false.
                    var curated = Context.TryGetCuratedDocumentation(globalId, installed?.VersionString);

                    return new
                    {
                        appId,
                        extension,
                        documentedVersion = curated?.Version,
                        installedVersion = installed?.VersionString,
                        versionMatches = curated?.VersionMatches ?? false,
                        text
                    };
                }
            }
        };

        private OaxAppDocLibrary Library()
        {
            // Without a library, every tool of this provider fails with a hint to fall back on the
            // catalogue's names and descriptions.
            return Context.GetAppDocLibrary()
                ?? throw new OaxUnavailableException("The app documentation is not installed in this instance.", "Go on with the app names and descriptions of oax_get_catalogue.");
        }
    }
}
