using OAXMcpTools;

using LanguageTexts = NordaRa.Handlers.LanguageHandler.C_AllText;

namespace Framework.Handlers
{
    internal sealed partial class OaxMcpHostAdapter
    {
        /// <summary>
        /// The package question of the run-through mode: why it is asked (the occasion), how many
        /// steps the next package holds, and how many steps the mode approved so far.
        /// </summary>
        private static string PackageQuestionFor(OaxRunThroughCounts counts, int packageSize, string? occasion, LanguageTexts texts)
        {
            return string.Format(
                texts.Messages.Informations.T4_McpRunThroughPackageQuestion,
                occasion ?? string.Empty,
                packageSize,
                counts?.Steps ?? 0,
                counts?.Packages ?? 0).Trim();
        }
    }
}
