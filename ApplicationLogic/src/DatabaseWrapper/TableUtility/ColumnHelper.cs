/*
 * Bridges wrapper columns to the database layer's column helpers and defines preview structures.
 * `FindName`/`FindNames` unwrap occupied columns so the database helper can pick free names.
 * `PreviewTable` keeps columns of string values under unique names, and
 * `GetColumnsFromPreviewTable` turns its names, handler types and formats into real requested
 * columns. `TypeDetector` and `RowTypeDetector` forward single values or whole rows to
 * database-layer type detection.
 */
using System.Data;
using Database.Columns;
using ApplicationLogic.DatabaseWrapper.Columns;

namespace ApplicationLogic.DatabaseWrapper.TableUtility
{
	public class ColumnHelper
	{
		/// <summary>
		/// Each occupied wrapper is unwrapped to its inner handler, because the database helper
		/// works on handlers.
		/// </summary>
		public static string FindName(string oldName, List<BaseColumn> occupiedColumns)
		{
			List<BaseColumnHandler> columns = new List<BaseColumnHandler>();
			foreach (var col in occupiedColumns)
			{
				columns.Add(col._Column);
			}
			return Database.TableUtility.ColumnHelper.FindName(oldName, columns);
		}

		public static List<string> FindNames(List<string> oldNames, List<BaseColumn> occupiedColumns)
		{
			
			List<BaseColumnHandler> columns = new List<BaseColumnHandler>();
			foreach (var col in occupiedColumns)
			{
				columns.Add(col._Column);
			}
			return Database.TableUtility.ColumnHelper.FindNames(oldNames, columns);
		}

		public static ColumnConnector GetColumnsFromSchema(DataTable schema, DatabaseWrapper database)
		{
			return new ColumnConnector(Database.TableUtility.ColumnHelper.GetColumnsFromSchema(schema, database._Database));
		}

		/// <summary>
		/// Names, types and formats are taken in column order, so index i of each list describes
		/// the same column.
		/// </summary>
		public static ColumnConnector GetColumnsFromPreviewTable(PreviewTable previewTable, DatabaseWrapper database)
		{
			ColumnConnector connector = new ColumnConnector();
			connector.RequestColumns(database, previewTable.GetColumnNames().ToArray(), previewTable.GetColumnTypes().ToArray(), previewTable.GetDataFormats().ToArray());
			return connector;
		}

		/// <summary>
		/// Returns a new list in the input order; `AddSuffix` below does the same at the end of
		/// each name.
		/// </summary>
		public static List<string> AddPrefix(IEnumerable<string> columnNames, string prefix)
		{
			List<string> names = new List<string>();
			foreach (var name in columnNames) names.Add(prefix + name);
			return names;
		}

		public static List<string> AddSuffix(IEnumerable<string> columnNames, string suffix)
		{
			List<string> names = new List<string>();
			foreach (var name in columnNames) names.Add(name + suffix);
			return names;
		}
	}
	
	public class PreviewTable
	{
		public List<PreviewColumn> Columns { get; private set; }
		/// <summary>
		/// Reads the row count from the first column's value count, and is 0 when there are no
		/// columns.
		/// </summary>
		public int RowCount
		{
			get
			{
				if (ColumnCount > 0) return this.Columns[0].Values.Count;
				return 0;
			}
		}

		public int ColumnCount
		{
			get
			{
				return this.Columns.Count;
			}
		}

		/// <summary>
		/// Holds every name handed out, including suffixed ones, so later suffixes cannot collide
		/// with them.
		/// </summary>
		private HashSet<string> _ColumnNames;
		/// <summary>
		/// Counts how often each base name was requested and supplies the next suffix number;
		/// suffixed names are not keys here.
		/// </summary>
		private SortedDictionary<string, int> _ColumnNameCount;

		public System.Globalization.CultureInfo UsedCultureInfo { get; private set; }
		
		public PreviewTable(System.Globalization.CultureInfo? usedCultInfo = null)
		{
			if (usedCultInfo == null) usedCultInfo = System.Globalization.CultureInfo.CurrentCulture;
			this.UsedCultureInfo = usedCultInfo;
			_ColumnNames = new HashSet<string>();
			_ColumnNameCount = new SortedDictionary<string, int>();
			Columns = new List<PreviewColumn>();
		}

		public void AddColumn(string name, Type type)
		{
			string n = name;
			// Blank or whitespace-only names become "COLUMN", so they get suffixes like any
			// repeated name.
			if (String.IsNullOrWhiteSpace(n)) n = "COLUMN";
			// remove newline to avoid bad column rendering in the GUI
			n = n.Replace("\n\r", "\n").Replace("\n", " ");

			// The first use of a base name is kept unchanged and starts its count at 1.
			if (!_ColumnNameCount.ContainsKey(n))    
			{
				this._ColumnNames.Add(n);
				this._ColumnNameCount.Add(n, 1);
			}
			else
			{
				string nname = n;
				// Adding "A" three times gives "A", "A_2", "A_3". If "A_2" was earlier added as a
				// plain name, the second "A" skips it in the loop and becomes "A_3".
				nname = nname + "_" + ++_ColumnNameCount[nname];
				n = nname;

				while (this._ColumnNames.Contains(n))
				{
					n = nname + "_" + ++_ColumnNameCount[nname];
				}

				this._ColumnNames.Add(n);
			}
			this.Columns.Add(new PreviewColumn(n, type));
		}

		/// <summary>
		/// Values fill columns by position, and null or `DBNull` is stored as "&lt;NULL&gt;". More
		/// values than columns makes the list indexer throw. Fewer values leave the later columns
		/// one value shorter.
		/// </summary>
		public void AddRow(IEnumerable<Object> values)
		{
			int i = 0;
			foreach (var value in values)
			{
				if(value is System.DBNull || value == null) this.Columns[i++].Values.Add("<NULL>");
				else this.Columns[i++].Values.Add(value.ToString());
			}
		}

		public List<string> GetColumnNames()
		{
			List<string> names = new List<string>();
			foreach (var c in this.Columns)
			{
				names.Add(c.ColumnName);
			}

			return names;
		}

		/// <summary>
		/// Each preview column's data type is mapped to its corresponding column handler type,
		/// which is the form `RequestColumns` takes.
		/// </summary>
		public List<Type> GetColumnTypes()
		{
			List<Type> types = new List<Type>();
			foreach (var t in this.Columns)
			{
				types.Add(BaseColumn.GetCorrespondingColumnHandler(t.DataType));
			}

			return types;
		}

		/// <summary>
		/// A column whose `DataFormat` was never set contributes null at its position.
		/// </summary>
		public List<string> GetDataFormats()
		{
			List<string> formats = new List<string>();
			foreach (var c in this.Columns)
			{
				formats.Add(c.DataFormat);
			}

			return formats;
		}
	}

	public class PreviewColumn
	{
		public string ColumnName { get; private set; }
		public Type DataType { get; private set; }
		/// <summary>
		/// Only the format can be changed after construction; name and type stay fixed.
		/// </summary>
		public string DataFormat { get; set; }
		public List<string> Values { get; private set; }

		public PreviewColumn(string name, Type type)
		{
			this.ColumnName = name;
			this.DataType = type;
			this.Values = new List<string>();
		}
	}

	public class TypeDetector
	{
		internal Database.TableUtility.TypeDetector _TypeDetector;
		
		/// <summary>
		/// Uses the current culture when none is given.
		/// </summary>
		public TypeDetector(bool valueAsText, int confirmThreshold)
			: this(valueAsText, confirmThreshold, System.Globalization.CultureInfo.CurrentCulture)
		{
			
		}

		public TypeDetector(bool valueAsText, int confirmThreshold, System.Globalization.CultureInfo cultInf)
		{
			_TypeDetector = new Database.TableUtility.TypeDetector(valueAsText, confirmThreshold, cultInf);
		}

		public Type GetDetectedType()
		{
			return _TypeDetector.GetDetectedType();
		}

		public void DetectType(object value)
		{
			_TypeDetector.DetectType(value);
		}

		public bool IsFinished()
		{
			return _TypeDetector.Finished;
		}

		public void SetCulture(System.Globalization.CultureInfo info)
		{
			_TypeDetector.SetCulture(info);
		}
	}

	public class RowTypeDetector
	{
		internal Database.TableUtility.RowTypeDetector _RowTypeDetector;
		
		/// <summary>
		/// `rowLength` fixes how many column positions are tracked; the current culture is used
		/// when none is given.
		/// </summary>
		public RowTypeDetector(int rowLength, bool valueAsText, int confirmThreshold) : this(rowLength,
			valueAsText,
			confirmThreshold, System.Globalization.CultureInfo.CurrentCulture)
		{
			
		}

		public RowTypeDetector(int rowLength, bool valueAsText, int confirmThreshold, System.Globalization.CultureInfo cultInfo)
		{
			_RowTypeDetector = new Database.TableUtility.RowTypeDetector(rowLength, valueAsText, confirmThreshold, cultInfo);
		}

		public bool IsFinished()
		{
			return _RowTypeDetector.Finished;
		}

		public Type[] GetDetectedTypes()
		{
			return _RowTypeDetector.GetDetectedTypes();
		}

		public void DetectTypes(object[] values)
		{
			_RowTypeDetector.DetectTypes(values);
		}

		public void DetectTypes(List<object> values)
		{
			_RowTypeDetector.DetectTypes(values);
		}

		public void DetectTypes(string[] values)
		{
			_RowTypeDetector.DetectTypes(values);
		}

		public void DetectTypes(List<string> values)
		{
			_RowTypeDetector.DetectTypes(values);
		}

		/// <summary>
		/// Sets the type at one column position by hand, by index, instead of relying on detection.
		/// </summary>
		public void SetTypeManual(int index, Type type)
		{
			_RowTypeDetector.SetTypeManual(index, type);
		}

		public void SetCulture(System.Globalization.CultureInfo info)
		{
			_RowTypeDetector.SetCulture(info);
		}
	}
}
