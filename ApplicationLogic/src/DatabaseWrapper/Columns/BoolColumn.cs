/*
 * Boolean column wrapper: CreateColumn asks the handler factory for a BoolColumnHandler in the
 * given database, and Clone wraps a clone of the current handler in a new BoolColumn. It keeps the
 * base's empty default format.
 */
using System;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class BoolColumn : BaseColumn
    {
 
        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new BoolColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Boolean Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.BoolColumnHandler),  isOriginal, null);
        }
    }
    
}
