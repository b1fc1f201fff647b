/*
 * Serves the concept documentation through two tools that need no pairing and run synchronously,
 * returning through Task.FromResult. The listing shows only advertised topics but all marks.
 * Reading a text checks the topic against the advertised list before asking the library. An
 * installed topic that is not advertised is therefore refused as nonexistent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace OAXMcpTools.Providers
{
    /// <summary>
    /// The concept documentation: what the terms of the program and of the tool answers mean.
    /// </summary>
    public sealed class ConceptDocsToolProvider : OaxProviderBase
    {
        public ConceptDocsToolProvider(IOaxMcpContext context) : base(context)
        {
        }

        public override IReadOnlyList<OaxTool> Tools => new[]
        {
            new OaxTool
            {
                Name = "oax_list_concepts",
                Description = "Lists the topics of the openAnalyzerX concept documentation with their purpose and headings, and the marks (words of the tool answers) each topic explains.",
                DataClass = OaxDataClass.ConceptDocs,
                RequiresPairing = false,
                Run = (call, ct) =>
                {
                    var library = Library();

                    // Topics are filtered by IsAdvertised, so the listing matches what
                    // oax_get_concept accepts; marks, about, language and appliesTo go out as they
                    // stand.
                    return Task.FromResult<object>(new
                    {
                        about = library.About,
                        language = library.Language,
                        appliesTo = library.AppliesTo,
                        topics = library.Topics.Where(topic => OaxConceptTopics.IsAdvertised(topic.Topic)),
                        marks = library.Marks
                    });
                }
            },
            new OaxTool
            {
                Name = "oax_get_concept",
                Description = "Returns the text of one topic of the concept documentation.",
                DataClass = OaxDataClass.ConceptDocs,
                RequiresPairing = false,
                InputSchema = OaxSchema.Object(OaxSchema.Choice("topic", "The topic to read.", OaxConceptTopics.Advertised, required: true)),
                Run = (call, ct) =>
                {
                    var topic = call.RequiredString("topic");

                    // This is checked against the same list the schema offers as choices, and the
                    // error message names every allowed topic.
                    if (!OaxConceptTopics.IsAdvertised(topic))
                    {
                        throw new OaxArgumentException($"There is no topic '{topic}'. Pick one of: {string.Join(", ", OaxConceptTopics.Advertised)}.");
                    }

                    // An advertised topic that the installed library lacks is reported as
                    // unavailable rather than as a wrong argument.
                    var text = Library().TryGetText(topic)
                        ?? throw new OaxUnavailableException($"The topic '{topic}' is not installed in this instance.", "Use oax_list_concepts to see the installed topics.");

                    return Task.FromResult<object>(new { topic, text });
                }
            }
        };

        /// <summary>
        /// Without a library, both tools fail, with a hint to go on without it.
        /// </summary>
        private OaxConceptLibrary Library()
        {
            return Context.GetConceptLibrary()
                ?? throw new OaxUnavailableException("The concept documentation is not installed in this instance.", "Go on without it; do not ask the user to install it.");
        }
    }
}
