using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents the implementation of <see cref="IListMembers"/> where <see cref="IListMember"/>s
    /// are <see cref="RoslynListMember"/>s.
    /// </summary>
    public class RoslynListMembers : ListMembers
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynListMembers"/> class.
        /// </summary>
        public RoslynListMembers()
        {
        }
    }
}
