/*
 * Selects table rows with a caller-supplied predicate. Process reads the named columns row by row
 * under the table's read lock and passes each row to the function. It adds the position of each
 * accepted row to PositionSet, which BaseFilter.ToTable turns into a new table. Matches are also
 * counted in the database's GenericEventCounter.
 */
using Database.Sets;
using Database.TableUtility;

namespace Database.TableOperations.Filters
{
	public sealed class FilterByFunction : BaseFilter
	{
		Func<object[], bool> FilterFunc;
		string[] ColumnNames;

		public FilterByFunction(TableHandler table, string[] colNames, Func<object[], bool> filterFunc,
			params string[] selectedColumns) : base(table, selectedColumns)
		{
			SelectedColumns = selectedColumns;
			FilterFunc = filterFunc;
			PositionSet = new PositionSet(Table.Database);
			this.ColumnNames = colNames;
		}

		protected override bool ApplyFilter(object?[] row)
		{
			return FilterFunc(row);
		}

		protected override void PostProcess()
		{
		}

		protected override void PreProcess()
		{
		}

		protected override void Process()
		{
			ColumnConnector connector = Table.GetColumnConnector(ColumnNames);


			// The inner finally closes the connector and the outer one releases the lock, so both
			// happen even when the loop returns early on cancellation.
			Table.ReadLock.Wait();
			try
			{
				//for timing
				DateTime startTime = DateTime.Now;

				//Reset the counter of matching rows
				this.Table.Database.GenericEventCounter = 0;

				try
				{
					connector.StartReading();
					for (int i = 0; i < connector.Count(); i++)
					{
						var row = connector.GetNextRow();

						if (this.ApplyFilter(row))
						{
							Table.Database.GenericEventCounter += 1;

							PositionSet.AddIndex(i);
						}

						// A cancelled token only asks the database to cancel; the loop itself
						// stops when CancelCallback returns true.
						if (CancelToken.IsCancellationRequested)
						{
							Table.Database.CancelOperation();
						}

						if (this.Table.Database.CancelCallback(i, PositionSet.ValueCount, connector.Count(), startTime))
						{
							//It is cancelled
							return;
						}
					}
				}
				finally
				{
					connector.FinishReading();
				}
			}
			finally
			{
				Table.ReadLock.Release();
			}
		}
	}
}
