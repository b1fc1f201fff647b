/*
 * Wraps the database layer's merge sort for a `Table`. One constructor sets the initial sort
 * columns with a single direction. The other passes only a chunk size, leaving the criteria to
 * chained `AddSortCriteria` calls. `ToTable` wraps the sorted result in a new `Table`.
 */
namespace ApplicationLogic.DatabaseWrapper.TableOperations.Sorts;

public class MergeSort : TableOperation
{
	Database.TableOperations.Sorts.BaseSort _Sort;

	public MergeSort(Table table, string[] colNames, bool ascending, int chunkSize = 1000000, params string[] selectedColumns) 
	{
		DatabaseWrapper.DBLogger.Debug("Merge Sort Table '" + table.GetName() + "' in ascending Order");
		_Sort = new Database.TableOperations.Sorts.MergeSort(table._Table, colNames, ascending, selectedColumns);
	}

	public MergeSort(Table table, int chunkSize = 1000000, params string[] selectedColumns)
	{
		DatabaseWrapper.DBLogger.Debug("Binary Sort Table '" + table.GetName() + "'");
		// `chunkSize` is forwarded here, with the selected columns limiting the output.
		_Sort = new Database.TableOperations.Sorts.MergeSort(table._Table, chunkSize, selectedColumns);
	}
	
	public override Table ToTable(string newTableName)
	{
		return new Table(this._Sort.ToTable(newTableName));
	}

	public MergeSort AddSortCriteria(string columnName, bool ascending)
	{
		DatabaseWrapper.DBLogger.Debug($"Criteria: {columnName} ascending: {ascending}");
		this._Sort.AddSortCriteria(columnName, ascending);
		return this;
	}
}
