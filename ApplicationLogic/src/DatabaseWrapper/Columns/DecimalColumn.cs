/*
 * Decimal column wrapper over DecimalColumnHandler; Clone wraps a clone of the handler. Its
 * default format groups thousands and shows one to four decimals, so 1234.5 renders as "1,234.5"
 * and 2 as "2.0" with comma grouping and a dot for decimals.
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class DecimalColumn : BaseColumn
    {

        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new DecimalColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Deciaml Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.DecimalColumnHandler),  isOriginal, null);
        }

        public override string GetDefaultFormatString()
        {
            return "#,###,##0.0###";
        }
    }

    
}
