
/*
 * Index column wrapper that builds its IndexColumnHandler itself, with no database or name. The
 * constructor, CreateColumn and Clone each create a fresh handler, so Clone does not copy the
 * current one and CreateColumn ignores all its arguments.
 */
namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class IndexColumn : BaseColumn
    {
      

        public IndexColumn()
        {
            _Column = new Database.Columns.IndexColumnHandler();

        }

        public override BaseColumn Clone()
        {
            return new IndexColumn { _Column = new Database.Columns.IndexColumnHandler() };
        }

        public override void CreateColumn(DatabaseWrapper database,string colName, bool isOriginal = true)
        {
            _Column = new Database.Columns.IndexColumnHandler();
        }
    }

}
