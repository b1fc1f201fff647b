/*
 * Time column wrapper over TimeColumnHandler; Clone wraps a clone of the current handler in a new
 * TimeColumn. The default format "T" is the .NET standard long time pattern of the current
 * culture.
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class TimeColumn : BaseColumn
    {

        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new TimeColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Time Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.TimeColumnHandler), isOriginal, null);
        }

        public override string GetDefaultFormatString()
        {
            return "T";
        }
    }

}
