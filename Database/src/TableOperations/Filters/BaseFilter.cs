/*
 * Runs a filter as PreProcess, Process and PostProcess in that order, then builds the new table
 * from the row positions left in PositionSet, keeping only SelectedColumns.
 */
using Database.Sets;

namespace Database.TableOperations.Filters
{
	public abstract class BaseFilter : TableOperation
	{
		protected abstract bool ApplyFilter(object?[] row);
		public PositionSet PositionSet { get; protected set; } = null!;
		public CancellationToken CancelToken { get; set; } = new(false);

		public BaseFilter(TableHandler table, params string[] selectedColumns) : base(table, selectedColumns)
		{
		}

		public override TableHandler ToTable(string newTableName)
		{
			PreProcess();
			Process();
			PostProcess();

			return Table.ApplyPositionSet(newTableName, PositionSet, false, SelectedColumns);
		}
	}
}
