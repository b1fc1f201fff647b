using System.Drawing;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// A completion item that inserts generated code (for example an event handler stub) at a
    /// position of its own when it is accepted.
    /// </summary>
    public class RoslynSpecialListMember : ListMember
    {
        public RoslynSpecialListMember(IListMembers owner)
            : base(owner)
        {
        }

        /// <summary>The code inserted at <see cref="InsertPosition"/>.</summary>
        public string InsertText { get; set; }

        /// <summary>Where <see cref="InsertText"/> goes (column, line).</summary>
        public Point InsertPosition { get; set; }
    }
}
