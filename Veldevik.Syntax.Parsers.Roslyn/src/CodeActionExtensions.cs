/*
 * Filters Roslyn code actions by their runtime type name before they are offered as fixes or
 * refactorings.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    internal static class CodeActionExtensions
    {
        public static bool CanBeApplied(
            this CodeAction codeAction,
            Document document,
            bool allDocuments)
        {
            if (codeAction == null)
                return false;

            var type = codeAction.GetType();

            // Exclude some code actions
            if (type.Name == "GenerateTypeCodeActionWithOption")
                return false;
            if (type.Name == "ChangeSignatureCodeAction")
                return false;
            // A type-generation action is rejected when the query covers one document and its
            // private _inNewFile flag is true; if that field is missing or not a bool, the action
            // is kept.
            if (type.Name == "GenerateTypeCodeAction" && !allDocuments)
            {
                var fieldInfo = type.GetField("_inNewFile", BindingFlags.NonPublic | BindingFlags.Instance);
                var propInfo = fieldInfo?.GetValue(codeAction);
                if (propInfo is bool inNewFile)
                    return !inNewFile;
            }

            return true;
        }
    }
}
