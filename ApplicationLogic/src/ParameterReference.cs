/*
 * Points at one parameter signature of an app node, identified by NodeID and ItemID, and turns it
 * into the data assigned to that parameter within a Project. Resolve and GetParameterSignature
 * both reach the app through GetReferencedApp and look the signature up by ItemID. Resolve goes
 * further and reads the signature's assignments. Validate checks that the node and signature exist
 * and folds the signature's own assignment check into its result. Equality, hashing and Clone use
 * only NodeID and ItemID, so separate instances naming the same parameter are interchangeable.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using System.Diagnostics.CodeAnalysis;
using ApplicationLogic.DataObjects.Results;

namespace ApplicationLogic;

/// <summary>
/// Aparameter reference when serialized is connected to
/// ApublicSerializable property of an app
/// </summary>
[Serializable]
public class ParameterReference : ItemReference
{

    protected ParameterReference() : base()
    {
    }


    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="appID"></param>
    /// <param name="itemID"></param>
    public ParameterReference(string appID, string itemID) : base(appID, itemID)
    {

    }

    /// <summary>
    /// Resolves the Reference to an Object, that this reference references
    /// </summary>
    /// <param name="project"></param>
    /// <returns></returns>
    public override object Resolve(Project project)
    {
        // A missing app or an unknown ItemID yields null rather than an exception, so callers must
        // handle a null result.
        BaseApp app = this.GetReferencedApp(project);
        if (app == null) return null;
        BaseParameterSignature param = app.GetParameterSignature(this.ItemID);
        if (param == null) return null;
        // With several assignments the values are flattened into one list. For example, one
        // assignment holding a list of 3 objects plus one holding a single object gives a list of
        // 4.
        if (param.Assignments.Count > 1)
        {
            List<BaseDataObject> objectList = new List<BaseDataObject>();
            foreach (var assigment in param.Assignments)
            {
                var list = assigment.AssignedValue as List<BaseDataObject>;
                if (list != null)
                {
                    objectList.AddRange(list);
                }
                else
                {
                    // An AssignedValue that is neither a List<BaseDataObject> nor a BaseDataObject
                    // becomes a null entry through the as cast.
                    objectList.Add(assigment.AssignedValue as BaseDataObject);
                }
            }
            return objectList;
        }
        else if (param.Assignments.Count == 1)
        {
            // A lone ReferenceAssignment returns its AssignedValue unchanged. Any other single
            // assignment, and zero assignments, fall through to GetAssignedDataObject.
            ReferenceAssignment asg = param.Assignments[0] as ReferenceAssignment;
            if (asg != null)
            {
                return asg.AssignedValue;
            }
        }
        return param.GetAssignedDataObject();
    }

    /// <summary>
    /// Differences between Resolve and GetParameterSignature!
    /// Resolve resolves the assigned Parameters and will return these.
    /// GetParameterSignature will return the parameter assignment without assigning it
    /// </summary>
    /// <param name="project"></param>
    /// <returns></returns>
    public BaseParameterSignature GetParameterSignature(Project project)
    {
        BaseApp app = this.GetReferencedApp(project);
        if (app == null) return null;
        return app.GetParameterSignature(this.ItemID);
    }

    public override string ToString()
    {
        return NodeID + "/" + ItemID;
    }

    /// <summary>
    /// Returns "&lt;NULL&gt;" unless both the node and the signature are found, so no half-built
    /// label is shown.
    /// </summary>
    public override string ToString(Project project)
    {
        AppNodeHandler refNode = GetReferencedNode(project);
        if (refNode != null)
        {
            BaseParameterSignature paramSig = GetParameterSignature(project);
            if (paramSig != null)
            {
                return refNode.DisplayName + "/" + paramSig.Text;
            }
        }
        return "<NULL>";
    }

    public override ValidationStatus Validate(Project project)
    {
        // Looks the node up by NodeID directly, so a missing node is reported with the
        // target-missing message before the signature is checked.
        AppNodeHandler refNode = project.GetAppNode(this.NodeID);
        if (refNode == null) return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_TargetElementMissing, NodeID));

        BaseParameterSignature signature = refNode.App.GetParameterSignature(this.ItemID);
        if (signature != null)
        {
            // The code comes from ValidateAssignments, but the message always starts with the
            // parameter-invalid text plus the signature's DisplayName, followed by a newline and
            // the signature's own message, even when that code is not an error.
            ValidationStatus signatureStatus = signature.ValidateAssignments();
            return new ValidationStatus(signatureStatus.Code, $"{String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParameterReferenceInvalid, signature.DisplayName)}\n{signatureStatus.Message}");
        }

        return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParameterReferenceInvalid, ItemID));
    }

    /// <summary>
    /// Two nulls compare equal and one null compares unequal. Otherwise both NodeID and ItemID must
    /// match by string equality.
    /// </summary>
    public static bool operator ==(ParameterReference a, ParameterReference b)
    {
        if (ReferenceEquals(a, b)) return true; if (a is null || b is null) return false;
        if (a.NodeID != b.NodeID) return false;
        if (a.ItemID != b.ItemID) return false;
        return true;
    }

    public static bool operator !=(ParameterReference a, ParameterReference b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Built from the same two fields that == compares, so references that are equal also produce
    /// equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return this.NodeID.GetHashCode() ^ this.ItemID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is ParameterReference))
        {
            return false;
        }
        else
        {
            return (this == (ParameterReference)obj);
        }
    }

    /// <summary>
    /// Copies only the two IDs, passing NodeID into the appID position of the public constructor.
    /// </summary>
    public override ParameterReference Clone()
    {
        return new ParameterReference(this.NodeID, this.ItemID);
    }
}
