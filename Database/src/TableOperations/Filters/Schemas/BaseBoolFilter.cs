/*
 * Base for conditions on boolean columns; it fixes DataType to bool for every subclass.
 */
using System;

namespace Database.TableOperations.Filters.Schemas
{
public abstract class BaseBoolFilter : BaseCondition
{
	public override Type DataType
	{
		get
		{
			return typeof(bool);
		}
	}

	public BaseBoolFilter(string columnName) : base(columnName)
	{
	}
}
}
