/*
 * Condition accepting a boolean value of true; it rejects null and DBNull.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
	public sealed class IsTrue : BaseBoolFilter
	{
		public IsTrue(string columnName) : base(columnName)
		{
		}

		public override bool AcceptValue(object? value)
		{
			if (value == DBNull.Value || value == null)
			{
				return false;
			}
			return (bool)value;
		}
	}
}
