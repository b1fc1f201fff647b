/*
 * Builds the plain-text instructions a client receives, from the egress policy and an optional
 * instance id. The text starts with a fixed introduction and the served data classes, then adds
 * one sentence group per case the policy allows. The registry also prefixes this text to a
 * session's first answer, passing null for the id.
 */
using System.Text;

namespace OAXMcpTools
{
    /// <summary>
    /// The instructions the server gives every client: what this instance serves and the rules the
    /// client works under.
    /// </summary>
    public static class OaxMcpPrimer
    {
        public static string BuildInstructions(IOaxEgressPolicy policy, string displayInstanceId)
        {
            var text = new StringBuilder();

            text.Append("This server is a running openAnalyzerX instance");

            // Null or empty leaves out the parenthesis, so the registry's briefing reads "a
            // running openAnalyzerX instance, a program…".
            if (!string.IsNullOrEmpty(displayInstanceId))
            {
                text.Append(" (instance ").Append(displayInstanceId).Append(')');
            }

            text.Append(", a program for audit data analysis. A project is a tree of nodes; app nodes run apps over tables and hold their parameters and results.");
            // With a null policy the text ends this part with "Served data classes: none."
            text.Append(" Served data classes: ").Append(policy?.Describe() ?? "none").Append('.');

            if (OaxDataClasses.ServesUserContent(policy))
            {
                text.Append(" Before any project content is served, pair this session: call oax_pair_session; the user reads the 5-digit pin in openAnalyzerX."
                    + " The user releases what you may see per project (release levels); what is not released is left out or marked as withheld - do not guess it."
                    + " Every change, run or data read is put to the user as a question and waits for the answer; a declined question changed nothing.");
            }

            // The comparison with true turns the null from a null policy into false, so no tool-id
            // sentence is added.
            if (policy?.IsAllowed(OaxDataClass.Structure) == true)
            {
                text.Append(" Nodes and apps are named by the ids the tools hand out (oax_get_project_tree, oax_get_catalogue, oax_find_apps); fetch them again after a change.");
            }

            if (policy?.IsAllowed(OaxDataClass.ConceptDocs) == true)
            {
                text.Append(" oax_get_concept explains the terms the answers use.");
            }

            return text.ToString();
        }
    }
}
