/*
 * Guid column wrapper: CreateColumn asks the handler factory for a GuidColumnHandler in the given
 * database, and Clone wraps a clone of the current handler. Its override returns the same empty
 * format string as the base.
 */
using System;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class GuidColumn : BaseColumn
    {
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new GuidColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Guid Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.GuidColumnHandler),  isOriginal, null);
        }

        public override string GetDefaultFormatString()
        {
            return "";
        }
    }
   
}
