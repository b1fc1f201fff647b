/*
 * Holds a named piece of generated script source as a list of lines and splices it into other
 * text. Subclasses fill SnippetLines in their constructors. SnippetText joins those lines on
 * demand, and InsertSnipped places that text at a clamped index, so callers can chain snippets by
 * inserting each one at the end of the text built so far.
 */
using ApplicationLogic.Scripting.ScriptTemplates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ApplicationLogic.Scripting.CodeSnippets
{
    public abstract class BaseCodeSnippet
    {
        #region Properties

        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public BaseScript Script { get; protected set; }
        public List<String> SnippetLines { get; protected set; }
        /// <summary>
        /// Rebuilt on every read, with Environment.NewLine appended after each line, so lines "a"
        /// and "b" give "a", break, "b", break, and an empty list gives an empty string.
        /// </summary>
        public string SnippetText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string elem in SnippetLines)
                {
                    sb.AppendLine(elem);
                }
                return sb.ToString();
            }
        }
        public bool IsAvailableToUser { get; protected set; }
        /// <summary>
        /// Length of a freshly built SnippetText, line breaks included; GenerateSourceCode uses it
        /// as the insert position for the next snippet.
        /// </summary>
        public int SnippedLength
        {
            get
            {
                return SnippetText.Length;
            }
        }

        #endregion

        public BaseCodeSnippet(String name, BaseScript script)
        {
            this.Name = name;
            this.Script = script;
            SnippetLines = new List<string>();
        }

        /// <summary>
        /// Empty source yields the snippet alone; otherwise the index is clamped to the source
        /// length, so for "ab" and index 5 the snippet lands after "b".
        /// </summary>
        public string InsertSnipped(String sourceText, int startindex)
        {
            if (sourceText == String.Empty)
            {
                return this.SnippetText;
            }
            else
            {
                return sourceText.Insert(Math.Min(startindex, sourceText.Length), this.SnippetText);
            }
        }
    }
}
