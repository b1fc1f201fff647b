/*
 * Integer column wrapper over LongColumnHandler; Clone wraps a clone of the handler. Its default
 * format "0" prints whole numbers without group separators, so 1234567 renders as "1234567".
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class LongColumn : BaseColumn
    {

        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new LongColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database,string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Long Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.LongColumnHandler),  isOriginal, null);
        }

        public override string GetDefaultFormatString()
        {
            return "0";
        }
    }

    
}
