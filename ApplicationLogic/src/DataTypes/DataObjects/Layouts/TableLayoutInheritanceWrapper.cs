/*
 * Groups a table layout with its table reference, the parent table's columns and a set of parent
 * table references; the set starts empty and cannot be replaced from outside, only filled.
 */
using System.Collections.Generic;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.Helper;
using ApplicationLogic.DatabaseWrapper.Columns;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    public class TableLayoutInheritanceWrapper
    {

        public TableLayoutDataObject TableLayout { get; set; }

        public TableReferenceResult TableReference { get; set; }

        public List<BaseColumn> ParentTableColumnsList { get; set; }

        public HashSet<TableReferenceResult> ParentTableReferencesSet { get; private set; } = new HashSet<TableReferenceResult>();

    }
}
