/*
 * Text column wrapper whose new columns use CachedStrVariableColumnHandler, the type
 * ConvertFromWrapper gives for TextColumn; Clone wraps a handler clone. No format override exists,
 * so the base's empty default applies.
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class TextColumn : BaseColumn
    {

        public override BaseColumn Clone()
        {
            DatabaseWrapper.DBLogger.Debug("Clone Column '" + GetName() + "'");
            return new TextColumn { _Column = this._Column.Clone() };
        }

        public override void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true)
        {
            DatabaseWrapper.DBLogger.Debug("Create Text Column '" + colName + "'");
            this._Column = Database.Columns.BaseColumnHandler.CreateColumnHandler(database._Database, colName, typeof(Database.Columns.CachedStrVariableColumnHandler),  isOriginal, null);
        }
    }


}
