/*
 * Base for operations whose result is written out as a new named table.
 */
using ApplicationLogic.DatabaseWrapper.Columns;

namespace ApplicationLogic.DatabaseWrapper.TableOperations;

public abstract class TableOperation
{
	public abstract Table ToTable(string newTableName);
}
