/*
 * Builds and inspects the TreeViewItem nodes of the evaluation results tree. Each result node
 * keeps its EvaluationResult in Tag. A node whose children are not yet evaluated holds a single
 * dummy child tagged with a marker string, which gives it an expander and tells the controller to
 * evaluate on expand. Node text joins name, type and value as "name (type) = value", and the image
 * is picked from the result kind and member metadata. Node paths join the expressions from the
 * root down, so expanded nodes can be found again after a rebuild.
 */
using System;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    internal static class EvaluationResultsTreeHelper
    {
        /// <summary>
        /// Tag of the dummy child; a string, so it cannot be mistaken for an EvaluationResult tag.
        /// </summary>
        private const string ExpansionDummyNode = "ExpansionDummy";
        /// <summary>
        /// Joins the expression segments of paths built by GetNodePath.
        /// </summary>
        private const string NodePathExpressionSeparator = "<#>";

        public static EvaluationResult GetResultFromNode(System.Windows.Controls.TreeViewItem node)
        {
            // A null Tag, as on the in-progress placeholder, yields null; other non-result tags,
            // such as the dummy's string, throw InvalidCastException.
            return (EvaluationResult)node.Tag;
        }

        public static System.Windows.Controls.TreeViewItem MakeResultNode(
            EvaluationResult result,
            EvaluationResultsTreeImages? images,
            bool isRootNode,
            Action<System.Windows.Controls.TreeViewItem>? onNodeExpanded,
            Action<System.Windows.Controls.TreeViewItem>? onNodeCollapsed)
        {
            GetNodeData(result, isRootNode, images, out var text, out var image, out var evaluateOnExpand);

            var node = new TreeViewItemWithImage
            {
                Text = text,
                Tag = result,
                Image = image,
            };

            // Expanded and Collapsed bubble up the tree, so marking them handled stops a child's
            // event from also running its ancestors' callbacks with the ancestor as sender.
            node.Expanded += (o, e) =>
            {
                e.Handled = true;
                onNodeExpanded?.Invoke((System.Windows.Controls.TreeViewItem)o!);
            };

            node.Collapsed += (o, e) =>
            {
                e.Handled = true;
                onNodeCollapsed?.Invoke((System.Windows.Controls.TreeViewItem)o!);
            };

            // Results with children get the dummy so the node shows an expander before anything is
            // evaluated.
            if (evaluateOnExpand)
                MakeNodeToBeEvaluatedOnExpand(node);

            return node;
        }

        /// <summary>
        /// Updates text and tag in place; the image is left unchanged because no image set is
        /// passed. The node must be a TreeViewItemWithImage. A result with children resets the node
        /// to unevaluated and collapsed; otherwise its children are removed.
        /// </summary>
        public static void ChangeResultNode(
            System.Windows.Controls.TreeViewItem node,
            EvaluationResult result,
            bool isRootNode)
        {
            GetNodeData(result, isRootNode, null, out var text, out var image, out var evaluateOnExpand);
            ((TreeViewItemWithImage)node).Text = text;
            node.Tag = result;

            if (evaluateOnExpand)
                MakeNodeToBeEvaluatedOnExpand(node);
            else
                node.Items.Clear();
        }

        /// <summary>
        /// Collapsing an expanded node raises Collapsed, so the collapse callback also runs from
        /// here.
        /// </summary>
        public static void MakeNodeToBeEvaluatedOnExpand(System.Windows.Controls.TreeViewItem node)
        {
            node.Items.Clear();
            node.Items.Add(new System.Windows.Controls.TreeViewItem { Tag = ExpansionDummyNode });
            node.IsExpanded = false;
        }

        /// <summary>
        /// True only for exactly one child whose Tag is the marker; an evaluated node with no
        /// children or with real children returns false.
        /// </summary>
        public static bool IsNodeToBeEvaluatedOnExpand(System.Windows.Controls.TreeViewItem node)
        {
            return node.Items.Count == 1 &&
                ((System.Windows.Controls.TreeViewItem)node.Items[0]).Tag is string s &&
                s == ExpansionDummyNode;
        }

        /// <summary>
        /// The placeholder has no Tag. images must contain "Evaluating", or the lookup throws.
        /// </summary>
        public static void ClearAndAddEvaluationInProgressNode(System.Windows.Controls.ItemCollection nodes, EvaluationResultsTreeImages images)
        {
            var image = images.GetImage("Evaluating");
            nodes.Clear();
            nodes.Add(new TreeViewItemWithImage { Text = "Evaluation in progress...", Image = image });
        }

        public static string GetNodePath(System.Windows.Controls.TreeViewItem node)
        {
            // Recursion stops at a node whose Parent is not a TreeViewItem: a root item, whose
            // parent is the TreeView, or a node not yet added anywhere. Example: expression C
            // under B under root A gives "A<#>B<#>C".
            if (node.Parent is not System.Windows.Controls.TreeViewItem parentNode)
                return GetResultFromNode(node).Expression;
            else
                return GetNodePath(parentNode) + NodePathExpressionSeparator + GetResultFromNode(node).Expression;
        }

        /// <summary>
        /// Uses the same mapping as GetResultData; any other result type throws.
        /// </summary>
        public static string GetImageName(EvaluationResult result)
        {
            if (result is ValueEvaluationResult valueResult)
                return GetMemberImageName(valueResult.Metadata.MemberKind, valueResult.Metadata.Visibility);
            else if (result is ErrorEvaluationResult)
                return "Error";
            else if (result is GroupEvaluationResult groupResult)
                return GetGroupImageName(groupResult.Tag);
            else
                throw new Exception();
        }

        /// <summary>
        /// The last out value tells whether the node should get a dummy child; the callers name it
        /// evaluateOnExpand.
        /// </summary>
        private static void GetNodeData(
            EvaluationResult result,
            bool isRootNode,
            EvaluationResultsTreeImages? images,
            out string? text,
            out ImageSource? image,
            out bool hasChildren)
        {
            GetResultData(result, images, out var typeFullName, out var valueString, out hasChildren, out image);

            var textBuilder = new System.Text.StringBuilder();

            // Root nodes show their Expression, children their Name.
            string? name = isRootNode ? result.Expression : result.Name;

            // Example: name "count", type "System.Int32" and a value give "count (System.Int32) =
            // " followed by the converted value. Without a name, only the value is shown and the
            // type is dropped; with neither, the text is empty.
            if (name != null)
            {
                textBuilder.Append(name);

                if (typeFullName != null)
                    textBuilder.AppendFormat(" ({0})", typeFullName);

                if (valueString != null)
                    textBuilder.Append(" = ");
            }

            if (valueString != null)
            {
                string valueLine = DebuggerEvaluationUtilities.EvalResultToUserString(
                    valueString,
                    (DebuggerEvaluationUtilities.EvalResultUserStringConversionParams?)null);
                textBuilder.Append(valueLine);
            }

            text = textBuilder.ToString();
        }

        /// <summary>
        /// images may be null, in which case no image is returned. Errors have no type and no
        /// children and show "Error: " plus the message; groups always report children and show
        /// their Description.
        /// </summary>
        private static void GetResultData(
            EvaluationResult result,
            EvaluationResultsTreeImages? images,
            out string? typeFullName,
            out string? valueString,
            out bool hasChildren,
            out ImageSource? image)
        {
            typeFullName = null;
            valueString = null;
            hasChildren = false;

            if (result is ValueEvaluationResult valueResult)
            {
                image = images?.GetImage(GetMemberImageName(valueResult.Metadata.MemberKind, valueResult.Metadata.Visibility));
                typeFullName = valueResult.Metadata.TypeFullName;
                valueString = valueResult.ValueString;
                hasChildren = valueResult.HasChildren;
            }
            else if (result is ErrorEvaluationResult errorResult)
            {
                image = images?.GetImage("Error");
                valueString = "Error: " + errorResult.ErrorMessage;
            }
            else if (result is GroupEvaluationResult groupResult)
            {
                image = images?.GetImage(GetGroupImageName(groupResult.Tag));
                valueString = groupResult.Description;
                hasChildren = true;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Unspecified kind maps to the public property image, and unspecified visibility to the
        /// public variant of its kind; any other value throws.
        /// </summary>
        private static string GetMemberImageName(EvaluatedMemberKind kind, EvaluatedMemberVisibility visibility)
        {
            return kind switch
            {
                EvaluatedMemberKind.Unspecified => "PropertyPublic",
                EvaluatedMemberKind.Property => visibility switch
                {
                    EvaluatedMemberVisibility.Public => "PropertyPublic",
                    EvaluatedMemberVisibility.Internal => "PropertyInternal",
                    EvaluatedMemberVisibility.Private => "PropertyPrivate",
                    EvaluatedMemberVisibility.Protected => "PropertyProtected",
                    EvaluatedMemberVisibility.Unspecified => "PropertyPublic",
                    _ => throw Check.GetEnumValueNotSupportedException(kind),
                },
                EvaluatedMemberKind.Field => visibility switch
                {
                    EvaluatedMemberVisibility.Public => "FieldPublic",
                    EvaluatedMemberVisibility.Internal => "FieldInternal",
                    EvaluatedMemberVisibility.Private => "FieldPrivate",
                    EvaluatedMemberVisibility.Protected => "FieldProtected",
                    EvaluatedMemberVisibility.Unspecified => "FieldPublic",
                    _ => throw Check.GetEnumValueNotSupportedException(kind),
                },
                _ => throw Check.GetEnumValueNotSupportedException(kind),
            };
        }

        /// <summary>
        /// Only the "StaticMembers" tag has its own image; every other group uses the public field
        /// image.
        /// </summary>
        private static string GetGroupImageName(string tag)
        {
            if (tag == "StaticMembers")
            {
                return "StaticMembers";
            }
            else
            {
                return "FieldPublic";
            }
        }
    }
}
