/*
 * Selects table rows that satisfy a FilterSchema. PreProcess builds the column index mapping for
 * each condition. Process then reads the schema's columns under the table's read lock and tests
 * each row with ApplyFilter. The positions of rows that pass go into PositionSet for
 * BaseFilter.ToTable.
 */
using Database.Sets;
using Database.TableOperations.Filters.Schemas;
using Database.TableUtility;

namespace Database.TableOperations.Filters
{
	public sealed class FilterBySchema : BaseFilter
	{
		FilterSchema Schema;
		List<List<int>> IndexMapping = null!;

		public FilterBySchema(TableHandler table, FilterSchema schema, params string[] selectedColumns) : base(table,
			selectedColumns)
		{
			Schema = schema;
			PositionSet = new PositionSet(Table.Database);
		}

		/// <summary>
		/// Conditions form OR-ed blocks of AND-ed conditions. With blocks [[A, B], [C]], a row
		/// passes when A and B both accept it or when C accepts it. An empty block passes every
		/// row, and a schema with no blocks passes none.
		/// </summary>
		protected override bool ApplyFilter(object?[] row)
		{
			for (int i = 0; i < Schema.Conditions.Count; i++)
			{
				List<int> conditionIndexMapping = IndexMapping[i];
				bool pass = true;
				var subBlock = Schema.Conditions[i];
				for (int j = 0; j < subBlock.Count; j++)
				{
					if (!subBlock[j].AcceptValue(row[conditionIndexMapping[j]]))
					{
						pass = false;
						break;
					}
				}
				if (pass)
				{
					return true;
				}
			}
			return false;
		}

		protected override void PostProcess()
		{
		}

		protected override void PreProcess()
		{
			// This must run before Process because ApplyFilter reads IndexMapping; ToTable keeps
			// that order.
			IndexMapping = Schema.CreateIndexMapping();
		}

		protected override void Process()
		{
			ColumnConnector connector = Table.GetColumnConnector(Schema.GetSelectedColumnNames());


			Table.ReadLock.Wait();
			try
			{
				//for timing
				DateTime startTime = DateTime.Now;

				try
				{
					connector.StartReading();
					for (int i = 0; i < connector.Count(); i++)
					{
						var row = connector.GetNextRow();

						if (this.ApplyFilter(row))
						{
							PositionSet.AddIndex(i);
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
