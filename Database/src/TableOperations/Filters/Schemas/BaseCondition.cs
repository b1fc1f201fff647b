/*
 * Base of the filter conditions: it holds the column name to read and requires AcceptValue and
 * DataType from subclasses.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
	public abstract class BaseCondition
	{

		public abstract bool AcceptValue(object? value);
		public string ColName { get; protected set; }
		public BaseCondition(string columnName)
		{
			ColName = columnName;
		}

		public abstract Type DataType { get; }
	}
}
