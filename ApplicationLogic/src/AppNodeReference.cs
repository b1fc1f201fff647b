/*
 * Points at an app node in a Project by its NodeID. Every lookup (the app, the node handler,
 * Resolve, the display text and validation) goes through project.GetAppNode with that ID. The
 * reference therefore holds no node itself and must be resolved against a project on each call.
 * Equality, hashing and cloning depend on NodeID alone.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Tree;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    [Serializable]
    [XmlInclude(typeof(ItemReference))]
    public class AppNodeReference : BaseReference
    {
        //==========================================| Properties

        public string NodeID;           //NodeID. //Required. //Must Exist
        /// <summary>
        /// Any blank or whitespace-only ID, such as "  ", counts as a null reference, not just a
        /// missing one.
        /// </summary>
        public override bool IsNullReference { get { return string.IsNullOrWhiteSpace(NodeID); } }

        //==========================================| Constructor(s)

        protected AppNodeReference() { }
        /// <summary>
        /// The argument becomes the NodeID unchanged.
        /// </summary>
        public AppNodeReference(string appID) { NodeID = appID; }


        //==========================================| Read Only Methods

        public BaseApp GetReferencedApp(Project project) { return project.GetAppNode(NodeID)?.App; }

        public bool DoesReferenceNode(Project project, string nodeID)
        {
            // A blank ID never matches, so no project lookup is made for it.
            if (string.IsNullOrWhiteSpace(nodeID)) { return false; }

            var refNode = GetReferencedNode(project);
            // The check is against the resolved node's LocalID, not this NodeID, and ignores case,
            // so "Node1" matches "node1".
            if (refNode != null && string.Equals(refNode.LocalID, nodeID, StringComparison.InvariantCultureIgnoreCase)) { return true; }
            return false;
        }
        public AppNodeHandler GetReferencedNode(Project project) { return project.GetAppNode(NodeID); }

        public override object Resolve(Project project) { return project.GetAppNode(NodeID); }
        public override string ToString() { return NodeID ?? ""; }
        public virtual string ToString(Project project)
        {
            var app = GetReferencedNode(project);
            // "<NULL>" is returned when the project has no node for this ID.
            if (app == null) { return "<NULL>"; }
            return app.DisplayName;
        }

        /// <summary>
        /// Checks run in order: a node that cannot be found gives ReferenceInvalid, and a found
        /// node whose app is NotExecuted or Failed gives ReferencedObjectMissing. Any other status
        /// is Valid with an empty message.
        /// </summary>
        public override ValidationStatus Validate(Project project)
        {
            var refNode = project.GetAppNode(NodeID);
            if (refNode == null) { return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_TargetElementMissing, NodeID)); }

            if (refNode.App.ExecutionStatus == BaseApp.Status.NotExecuted || refNode.App.ExecutionStatus == BaseApp.Status.Failed) { return new ValidationStatus(ValidationStatus.ValidationCode.ReferencedObjectMissing, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_TargetAppNotExecuted, refNode.DisplayName)); }

            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }

        //==========================================| Operations
        public static bool operator ==(AppNodeReference a, AppNodeReference b) { if (ReferenceEquals(a, b)) return true; if (a is null || b is null) return false; return a.NodeID == b.NodeID; }
        /// <summary>
        /// A null operand equals only null.
        /// </summary>
        public static bool operator !=(AppNodeReference a, AppNodeReference b) { return !(a == b); }

        public override int GetHashCode() { return NodeID.GetHashCode(); }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AppNodeReference)) { return false; }
            else { return this == (AppNodeReference)obj; }
        }

        /// <summary>
        /// The copy carries the same NodeID, so == reports it equal to this one.
        /// </summary>
        public override AppNodeReference Clone() { return new AppNodeReference(NodeID); }
    }
}
