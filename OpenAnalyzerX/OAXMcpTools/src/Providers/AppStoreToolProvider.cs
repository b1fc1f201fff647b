/*
 * Lists the installed apps through two tools that share CatalogueAsync: the catalogue passes no
 * words and gets every app, and the search passes the words of its query and gets only the apps
 * that contain them all. CatalogueAsync walks the store snapshot, attaches a documented profile to
 * each app when the AppDocumentation class is served, and builds one entry per app with its id
 * from the current scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Apps;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The installed apps: the whole catalogue, or the ones that fit a search.
    /// </summary>
    public sealed class AppStoreToolProvider : OaxProviderBase
    {
        public AppStoreToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_get_catalogue",
                Description = "Lists the apps installed in this instance (id, name, version, category, whether curated documentation exists). Use the ids to insert apps or read their documentation.",
                DataClass = OaxDataClass.Structure,
                Run = async (call, ct) => new { apps = await CatalogueAsync(null, ct).ConfigureAwait(false) }
            },
            new OaxTool
            {
                Name = "oax_find_apps",
                Description = "Finds installed apps whose name, description or documented purpose contains all the given words (case is ignored).",
                DataClass = OaxDataClass.Structure,
                InputSchema = OaxSchema.Object(OaxSchema.Text("query", "Words to look for, separated by blanks.", required: true)),
                Run = async (call, ct) =>
                {
                    // The query is split on single blanks with empty parts dropped; a query of
                    // only blanks gives no words, and since All is true on an empty array, every
                    // app is returned.
                    var words = call.RequiredString("query").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    return new { apps = await CatalogueAsync(words, ct).ConfigureAwait(false) };
                }
            }
        };

        private async Task<IReadOnlyList<object>> CatalogueAsync(string[] words, CancellationToken ct)
        {
            // The snapshot is awaited before the id scope is created, as in AppIdsAsync, so that
            // app ids resolve against the current register.
            var apps = await Context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);
            var ids = Context.IdHashes.CreateScope(Context.IdHashes.Nodes);
            // When documentation is not served, profiles stay null: every entry then has a null
            // purpose and documented false, and a search cannot match on a summary.
            var profiles = Context.IsServed(OaxDataClass.AppDocumentation) ? Context.GetAppDocLibrary()?.Profiles : null;

            var found = new List<object>();

            foreach (var app in apps.Where(app => app is not null))
            {
                // The first profile whose global id matches, ignoring case, is used.
                var profile = profiles?.FirstOrDefault(entry => string.Equals(entry.GlobalId, app.GlobalID, StringComparison.OrdinalIgnoreCase));
                var name = app.GetLocalizedAppDisplayName(true);
                var description = app.LocalizedDescription;

                // Each word must appear in at least one of the name, the description or the
                // profile summary; for example, "sort date" matches an app with "sort" in its name
                // and "date" in its description.
                if (words is not null && !words.All(word => Contains(name, word) || Contains(description, word) || Contains(profile?.Summary, word)))
                {
                    continue;
                }

                found.Add(new
                {
                    appId = ids.AppId(app.GlobalID),
                    name,
                    description,
                    version = app.VersionString,
                    category = app.Category.ToString(),
                    isSwitch = app is SwitchApp,
                    purpose = profile?.Summary,
                    documented = profile is not null
                });
            }

            return found;
        }

        /// <summary>
        /// A null text never matches; the comparison uses the current culture and ignores case.
        /// </summary>
        private static bool Contains(string text, string word) =>
            text is not null && text.Contains(word, StringComparison.CurrentCultureIgnoreCase);
    }
}
