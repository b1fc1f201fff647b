using System.IO;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Helpers around table layouts.
    /// </summary>
    public static class LayoutHelper
    {
        private static readonly XmlSerializer _layoutSerializer = new XmlSerializer(typeof(TableLayoutDataObject));

        /// <summary>
        /// The layout a table result is shown with: one column layout per column of the result's table, in display
        /// order (ColumnOrder first, then the table order), with the result layout's settings where it has some and
        /// the column name as display name where none is set. The result's own layout is not changed.
        /// </summary>
        public static TableLayoutDataObject GetEffectiveTableLayout(AppNodeHandler node, TableReferenceResult tblRes)
        {
            TableLayoutDataObject layout = tblRes.Layout ?? new TableLayoutDataObject();
            Project project = tblRes.Project ?? node?.Project;
            List<BaseColumn> columns = project.Database.GetTable(tblRes.TableName).GetAllColumns();

            TableLayoutDataObject effective = new TableLayoutDataObject();
            effective.TableDisplayName = layout.TableDisplayName;
            effective.InheritTableLayout = layout.InheritTableLayout;
            effective.PullParentTableLayout = layout.PullParentTableLayout;
            effective.PullParentTableLayoutReplaceLocal = layout.PullParentTableLayoutReplaceLocal;
            effective.PullParentTableLayoutTabRefName = layout.PullParentTableLayoutTabRefName;

            var ordered = columns
                .Select((col, index) => (name: col.GetName(), index, pos: layout.GetColumnPosition(col.GetName())))
                .OrderBy(c => c.pos < 0 ? int.MaxValue : c.pos)
                .ThenBy(c => c.index)
                .ToList();

            int position = 0;
            foreach (var col in ordered)
            {
                ColumnLayoutDataObject colLayout = layout.GetColumnLayout(col.name);
                colLayout = colLayout != null ? (ColumnLayoutDataObject)colLayout.Clone() : ColumnLayoutDataObject.CreateEmptyLayout(col.name);
                colLayout.ColumnName = col.name;
                if (string.IsNullOrWhiteSpace(colLayout.ColumnDisplayName))
                {
                    colLayout.ColumnDisplayName = col.name;
                }
                effective.ColumnLayouts.Add(colLayout);
                effective.ColumnOrder[col.name] = position++;
                double width = layout.GetColumnWidth(col.name);
                if (!double.IsNaN(width))
                {
                    effective.ColumnWidths[col.name] = width;
                }
            }
            return effective;
        }

        /// <summary>
        /// MD5 over the serialized layout, to notice layout edits; empty for no layout.
        /// </summary>
        public static string GetTableLayoutMD5Fingerprint(TableLayoutDataObject layout)
        {
            if (layout == null)
            {
                return string.Empty;
            }
            using StringWriter sw = new StringWriter();
            _layoutSerializer.Serialize(sw, layout);
            return StringHelper.GetMD5HashString(sw.ToString());
        }
    }
}
