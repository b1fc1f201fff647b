using System;
using Microsoft.CodeAnalysis.Options;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Event argument class that contains Roslyn code formatting Options property.
    /// </summary>
    public class FormattingOptionsEventArgs : EventArgs
    {
        /// <summary>
        /// The options may be replaced by a handler through the settable property.
        /// </summary>
        public FormattingOptionsEventArgs(OptionSet options)
        {
            Options = options;
        }

        /// <summary>
        /// Gets or sets the code formatting options.
        /// </summary>
        public OptionSet Options { get; set; }
    }
}
