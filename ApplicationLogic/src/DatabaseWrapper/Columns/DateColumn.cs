/*
 * Date column wrapper: CreateColumn asks the handler factory for a DateColumnHandler, and Clone
 * wraps a clone of the current handler in a new DateColumn. The default format "d" is the .NET
 * standard short date pattern of the current culture.
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class DateColumn : BaseColumn
    {

        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new DateColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Date Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.DateColumnHandler),  isOriginal, null);
        }

        public override string GetDefaultFormatString()
        {
            return "d";
        }
    }

    
}
