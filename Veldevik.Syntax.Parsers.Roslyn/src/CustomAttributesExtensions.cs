/*
 * Decides whether an export attribute's constructor arguments name a given language, comparing
 * plain string arguments and the string elements of array arguments.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    internal static class CustomAttributesExtensions
    {
        public static bool IsSupportedLanguage(
            this CustomAttributeData attribute,
            string language)
        {
            foreach (var arg in attribute.ConstructorArguments)
            {
                if (arg.Value is string s)
                {
                    if (s == language)
                        return true;
                    continue;
                }

                // Array arguments, such as a params list of extra languages, arrive as a
                // collection of typed arguments whose values are unwrapped. For example, arguments
                // ("C#", ["Visual Basic"]) queried for "Visual Basic" skip "C#" and match the
                // second element.
                if (arg.Value is System.Collections.IEnumerable a)
                    foreach (var next in a)
                    {
                        if (next is string next2)
                            s = next2;
                        else
                        if (next is CustomAttributeTypedArgument argValue)
                            s = argValue.Value as string;
                        else
                            s = null;

                        if (s != null)
                        {
                            if (s == language)
                                return true;
                            continue;
                        }
                    }
            }

            return false;
        }
    }
}
