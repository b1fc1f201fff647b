/*
 * Wraps a database-layer column connector that groups columns for row-wise access. Calls are
 * forwarded to the inner connector, and inner columns are converted to `BaseColumn` wrappers when
 * they are handed out. `RequestColumns` replaces the inner connector with newly requested database
 * columns. `Combine` and the set operations return new wrappers around new inner connectors,
 * leaving this one unchanged. Writing and reading are exposed as paired Start/Finish calls
 * alongside the row accessors.
 */
using ApplicationLogic.DatabaseWrapper.Columns;

namespace ApplicationLogic.DatabaseWrapper.TableUtility;

public class ColumnConnector
{
	/// <summary>
	/// Every method delegates to this object; `RequestColumns` replaces it and
	/// `RequestImprintOfColumns` sets it on the new wrapper.
	/// </summary>
	internal Database.TableUtility.ColumnConnector _Connector;

	public ColumnConnector()
	{
		_Connector = new Database.TableUtility.ColumnConnector();
	}
	
	internal ColumnConnector(Database.TableUtility.ColumnConnector connector)
	{
		_Connector = connector;
	}
	
	/// <summary>
	/// Builds a fresh wrapper for each inner column on every call, so the returned list is not tied
	/// to the connector.
	/// </summary>
	public List<BaseColumn> GetColumns()
	{
		List<BaseColumn> columns = new List<BaseColumn>();
		foreach (var col in _Connector.Columns)
		{
			columns.Add(BaseColumn.CreateColumnWrapper(col));
		}

		return columns;
	}

	/// <summary>
	/// A column whose inner column is already in the connector is skipped, so adding it twice does
	/// not duplicate it.
	/// </summary>
	public void AddColumns(params BaseColumn[] columns)
	{
		foreach (var column in columns)
		{
			if(!_Connector.Columns.Contains(column._Column))
				_Connector.Columns.Add(column._Column);
		}
	}

	public string[] GetColumnNames()
	{
		return _Connector.GetColumnNames();
	}

	/// <summary>
	/// Returns the wrapper classes' types, one per column in connector order; `GetColumnDataTypes`
	/// returns the inner connector's data types instead.
	/// </summary>
	public Type[] GetColumnTypes()
	{
		Type[] types = new Type[_Connector.Columns.Count];
		int i = 0;
		foreach (var col in _Connector.Columns)
		{
			var wrap = BaseColumn.CreateColumnWrapper(col);
			types[i] = wrap.GetType();
			i++;
		}

		return types;
	}

	/// <summary>
	/// The position comes from the first column's current index; -1 means the connector has no
	/// columns.
	/// </summary>
	public int GetNextRecordPosition()
	{
		if (_Connector.ColumnCount() > 0) return _Connector.Columns[0].GetCurrentIndex();
		return -1;
	}

	public Type[] GetColumnDataTypes()
	{
		return _Connector.GetColumnDataTypes();
	}

	public object? [] GetNextRow()
	{
		return _Connector.GetNextRow();
	}

	public object?[] GetRowAt(int index)
	{
		return _Connector.GetRowAt(index);
	}

	public void WriteRow(params object?[] rowData)
	{
		_Connector.WriteRow(rowData);
	}
	public void WriteRow(params string?[] rowData)
	{
		_Connector.WriteRow(rowData);
	}
	public void WriteRow(params object?[][] rowdata)
	{
		_Connector.WriteRow(rowdata);
	}
	public void WriteRow(params string?[][] rowdata)
	{
		_Connector.WriteRow(rowdata);
	}
	public void WriteRow(List<string?> rowdata)
	{
		_Connector.WriteRow(rowdata);
	}
	public void WriteRow(List<object?> rowdata)
	{
		_Connector.WriteRow(rowdata);
	}
	public void WriteEmptyRow()
	{
		_Connector.WriteEmptyRow();
	}
	
	public void StartWriting()
	{
		
		// The column names are joined only for this log line.
		DatabaseWrapper.DBLogger.Debug("Start writing to Columns '" + String.Join(",", GetColumnNames()) + "'");
		_Connector.StartWriting();
	}

	/// <summary>
	/// `useAsNewDataSet` defaults to true and is passed to the inner connector unchanged.
	/// </summary>
	public void FinishWriting(bool useAsNewDataSet = true)
	{
		DatabaseWrapper.DBLogger.Debug("Finish writing to Columns '" + String.Join(",", GetColumnNames()) + "'");
		_Connector.FinishWriting(useAsNewDataSet);
	}

	public void StartReading()
	{
		DatabaseWrapper.DBLogger.Debug("Start reading Columns '" + String.Join(",", GetColumnNames()) + "'");
		_Connector.StartReading();
	}

	public void FinishReading()
	{
		DatabaseWrapper.DBLogger.Debug("Finish reading Columns '" + String.Join(",", GetColumnNames()) + "'");
		_Connector.FinishReading();
	}

	public int RowCount()
	{
		return _Connector.Count();
	}

	public int ColumnCount()
	{
		return _Connector.ColumnCount();
	}

	public ColumnConnector Combine(ColumnConnector other)
	{
		DatabaseWrapper.DBLogger.Debug("Combine Column Connectors");
		return new ColumnConnector(_Connector.Combine(other._Connector));
	}

	/// <summary>
	/// `colTypes` are wrapper types matched to `colNames` by index; each is converted to its
	/// database-layer type before the request. The result replaces the current inner connector,
	/// dropping columns added earlier.
	/// </summary>
	public void RequestColumns(DatabaseWrapper database, string[] colNames, Type[] colTypes, string[]? dataFormats = null)
	{
		DatabaseWrapper.DBLogger.Debug($"Request {colNames.Length} Columns of different types");
		var convertedTypes = new Type[colTypes.Length];
		for (int i = 0; i < convertedTypes.Length; i++)
		{
			convertedTypes[i] = BaseColumn.ConvertFromWrapper(colTypes[i]);
		}
		this._Connector = Database.TableUtility.ColumnConnector.RequestColumns(database._Database, colNames,
			convertedTypes, 
			dataFormats);
	}

	/// <summary>
	/// Same as the overload above, but every requested column gets the one converted type.
	/// </summary>
	public void RequestColumns(DatabaseWrapper database, string[] colNames, Type colType)
	{
		DatabaseWrapper.DBLogger.Debug($"Request {colNames.Length} Columns of Type '{colType.Name}'");
		var convertedType = BaseColumn.ConvertFromWrapper(colType);
		this._Connector = Database.TableUtility.ColumnConnector.RequestColumns(database._Database, colNames,
			convertedType);
	}

	/// <summary>
	/// The imprint comes from the inner connector and is returned in a new wrapper; this connector
	/// is not changed.
	/// </summary>
	public ColumnConnector RequestImprintOfColumns(DatabaseWrapper database)
	{
		DatabaseWrapper.DBLogger.Debug("Request imprint of Columns");
		ColumnConnector con = new ColumnConnector();
		con._Connector = this._Connector.RequestImprintOfColumns(database._Database);
		return con;
	}

	public void RenameColumns(List<string> newNames)
	{
		DatabaseWrapper.DBLogger.Debug("Rename Columns");
		_Connector.RenameColumns(newNames);
	}

	public ColumnConnector Union(ColumnConnector other)
	{
		DatabaseWrapper.DBLogger.Debug("ColumnConnector Union");
		return new ColumnConnector(_Connector.Union(other._Connector));
	}

	public ColumnConnector Intersection(ColumnConnector other)
	{
		DatabaseWrapper.DBLogger.Debug("ColumnConnector Intersection");
		return new ColumnConnector(_Connector.Intersection(other._Connector));
	}

	public ColumnConnector Difference(ColumnConnector other)
	{
		DatabaseWrapper.DBLogger.Debug("ColumnConnector Difference");
		return new ColumnConnector(_Connector.Difference(other._Connector));
	}
	
	
}
