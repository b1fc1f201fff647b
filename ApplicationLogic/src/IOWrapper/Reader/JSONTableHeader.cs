using System;
using System.Collections.Generic;

namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// Header of the JSON table file.
    /// </summary>
    public sealed class JSONTableHeader
    {
        /// <summary>Structure type token. Empty if not set.</summary>
        public string StructureType { get; init; } = string.Empty;
        /// <summary>Number of columns.</summary>
        public int ColumnCount { get; init; }
        /// <summary>Number of rows.</summary>
        public int RowCount { get; init; }
        /// <summary>Column definitions.</summary>
        public IReadOnlyList<ColumnDefinition> Columns { get; init; } = Array.Empty<ColumnDefinition>();
    }
}
