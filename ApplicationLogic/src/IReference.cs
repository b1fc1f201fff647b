namespace ApplicationLogic
{
    /// <summary>
    /// A reference into the project (node, property or parameter) that can be resolved.
    /// </summary>
    public interface IReference
    {
        object Resolve(Project project);

        bool IsNullReference { get; }
    }
}
