/*
 * Contract for inserting one record given as objects, strings or an array, returning success as a
 * bool.
 */
namespace ApplicationLogic.DatabaseWrapper.TableUtility;

public abstract class BaseTableInserter
{
	public abstract bool InsertRecord(List<object> record);
	public abstract bool InsertRecord(List<string> record);
	public abstract bool InsertRecord(object[] record);
}
