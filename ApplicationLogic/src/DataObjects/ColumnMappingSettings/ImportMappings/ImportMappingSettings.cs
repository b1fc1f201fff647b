/*
 * Describes one column that an import creates: destination name, data type, format text and
 * source/destination positions. GetColumn turns the destination type into the matching column
 * class, creates that column in the given database under DestColumnName, then applies DataFormat.
 */
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using static Database.DatabaseDataModel;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings
{
	[Serializable]
	public class ImportMappingSettings
	{
		public int SourceColumnPosition { get; set; }
		public int DestColumnPosition { get; set; }
		public string DestColumnName { get; set; }
		public string DataFormat { get; set; }
		public DataType DestinationType { get; set; }
		
		// parameterless constructor is required for deserialization of object
		protected ImportMappingSettings(){}

		public ImportMappingSettings(string destColName, DataType destType)
		{
			DestColumnName = destColName;
			DestinationType = destType;
		}

		/// <summary>
		/// Maps each of the seven handled DataType values to its column class; for example,
		/// WholeNumber becomes a LongColumn and RealNumber a DecimalColumn.
		/// </summary>
		public BaseColumn GetColumn(DatabaseWrapper.DatabaseWrapper database)
		{
			BaseColumn newColumn = null;
			switch (DestinationType)
			{
				case DataType.Text:
					newColumn = new TextColumn();
					break;

				case DataType.WholeNumber:
					newColumn = new LongColumn();
					break;

				case DataType.RealNumber:
					newColumn = new DecimalColumn();
					break;

				case DataType.Bool:
					newColumn = new BoolColumn();
					break;

				case DataType.Date:
					newColumn = new DateColumn();
					break;

				case DataType.Time:
					newColumn = new TimeColumn();
					break;

				case DataType.Guid:
					newColumn = new GuidColumn();
					break;
					
			}
			// The column is created in the database before its format is set.
			newColumn.CreateColumn(database, DestColumnName, true);
			newColumn.SetFormat(DataFormat);
			return newColumn;
		}
		
	}
}
