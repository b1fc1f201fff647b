/*
 * Despite the class name, both constructors wrap the database layer's merge sort over the table's
 * inner table. `ToTable` materializes the sorted rows as a new `Table`, and `AddSortCriteria`
 * returns the same instance so criteria can be chained.
 */
namespace ApplicationLogic.DatabaseWrapper.TableOperations.Sorts;

public class BinarySort : TableOperation
{
	Database.TableOperations.Sorts.BaseSort _Sort;
	
	public BinarySort(Table table, string[] colNames, bool ascending, params string[] selectedColumns)
	{
		DatabaseWrapper.DBLogger.Debug("BinarySort Table '" + table.GetName() + "' in ascending Order");
		// The given sort columns all use the one `ascending` flag; later criteria can be added
		// with `AddSortCriteria`.
		_Sort = new Database.TableOperations.Sorts.MergeSort(table._Table, colNames, ascending, selectedColumns);
	}

	public BinarySort(Table table, params string[] selectedColumns)
	{
		DatabaseWrapper.DBLogger.Debug("BinarySort Table '" + table.GetName() + "'");
		// 1000000 is passed in the position where the `MergeSort` wrapper passes its `chunkSize`.
		_Sort = new Database.TableOperations.Sorts.MergeSort(table._Table, 1000000, selectedColumns);
	}

	public override Table ToTable(string tableName)
	{
		return new Table(_Sort.ToTable(tableName));
	}

	public BinarySort AddSortCriteria(string columnName, bool ascending)
	{
		DatabaseWrapper.DBLogger.Debug($"Criteria: {columnName} ascending: {ascending}");
		_Sort.AddSortCriteria(columnName, ascending);
		return this;
	}
}
