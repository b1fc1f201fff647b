using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Database.Columns;
using Database.Exceptions;

namespace Database.TableUtility
{
    /// <summary>
    /// Base for inserters that take a whole record as a list of values; the return value tells
    /// whether the record was stored.
    /// </summary>
    public abstract class BaseTableInserter
    {
        protected int InsertedRows = new();   // statistic
        protected bool EmptyAsNull = false;

        public abstract bool InsertRecord(List<object> record);
    }

    /// <summary>
    /// This class is used to connect multiple <see cref="BaseColumnHandler"/> together in other to access 
    /// decoded data from multiple <see cref="BaseColumnHandler"/> on logcial records
    /// </summary>
    public class ColumnConnector
    {
        public List<BaseColumnHandler> Columns;

        public ColumnConnector(List<BaseColumnHandler> columns)
        {
            this.Columns = columns;
        }

        public ColumnConnector(params BaseColumnHandler[] columns)
        {
            this.Columns = columns.ToList();
        }

        public string[] GetColumnNames()
        {
            string[] names = new string[Columns.Count];
            int i = 0;
            foreach (var col in Columns)
            {
                names[i++] = col.Name;
            }
            return names;
        }

        public Type[] GetColumnTypes()
        {
            Type[] types = new Type[Columns.Count];
            int i = 0;
            foreach (var col in Columns)
            {
                types[i++] = col.GetType();
            }
            return types;
        }

        public Type[] GetColumnDataTypes()
        {
            Type[] types = new Type[Columns.Count];
            int i = 0;
            foreach (var col in Columns)
            {
                types[i++] = col.DataType;
            }
            return types;
        }

        /// <summary>
        /// Retrive the next 'record' of the ColumnHandlers Combined
        /// </summary>
        public object?[] GetNextRow()
        {
            object?[] objects = new object?[Columns.Count];

            for (int i = 0; i < Columns.Count; i++)
            {
                objects[i] = Columns[i].GetNextValue();
            }

            return objects;
        }

        /// <summary>
        /// Gets the Row at a given index
        /// </summary>
        public object?[] GetRowAt(int index)
        {
            object?[] objects = new object?[Columns.Count];

            for (int i = 0; i < Columns.Count; i++)
            {
                objects[i] = Columns[i].GetValueAt(index);
            }

            return objects;
        }

        /// <summary>
        /// Builds a sort key: each column's sort bytes in column order, then the row index as 4
        /// big-endian bytes. With two 8-byte columns the key is 20 bytes, and the index sits at
        /// bytes 16 to 19.
        /// </summary>
        internal byte[] GetBytesAt(int index, bool[] ascendingPerColumn, HashSet<int> longTextDict)
        {
            int byteLen = 4;    // first 4 byte being the index are always included since all rows must have a index value
            foreach (var col in Columns)
            {
                byteLen += col.GetSortBytesLenght();
            }
            byte[] ret = new byte[byteLen];

            // Reused as the write offset; each column advances it by its fixed sort length, not by
            // the length of the bytes it returned.
            byteLen = 0;

            for (int i = 0; i < Columns.Count; i++)
            {
                var colByte = Columns[i].GetBytesAt(index, ascendingPerColumn[i], longTextDict);
                Array.Copy(colByte, 0, ret, byteLen, colByte.Length);
                byteLen += Columns[i].GetSortBytesLenght();
            }

            // Reversed on little-endian machines so the index is big-endian, making equal keys
            // order by row index when compared byte by byte.
            var indexBytes = BitConverter.GetBytes(index);
            if (BitConverter.IsLittleEndian)
            { Array.Reverse(indexBytes); }

            Array.Copy(indexBytes, 0, ret, ret.Length - 4, 4);
            return ret;
        }

        /// <summary>
        /// Same sort key as above, filled into sortKey in place (GetSortBytesLenght() bytes).
        /// </summary>
        internal void GetBytesAt(int index, bool[] ascendingPerColumn, ref Span<byte> sortKey, HashSet<int> longTextDict)
        {
            int start = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].GetBytesAt(index, ascendingPerColumn[i], start, sortKey, longTextDict);
                start += Columns[i].GetSortBytesLenght();
            }

            Span<byte> indexBytes = sortKey.Slice(start, 4);
            BitConverter.TryWriteBytes(indexBytes, index);
            if (BitConverter.IsLittleEndian)
            { indexBytes.Reverse(); }
        }

        internal int GetSortBytesLenght()
        {
            int byteLen = 0;

            for (int i = 0; i < Columns.Count; i++)
            {
                byteLen += Columns[i].GetSortBytesLenght();
            }
            return byteLen + 4;    // plus 4 byte being the index
        }

        /// <summary>
        /// Attempts to store a record with the given data in the underlaying columns nic same order as
        /// the columns were given. The amount of objects in 'rowData' must match the amount of columns
        /// the ColumnConnector has access to. Type are checked and DBNulls are inserted when no data is given.
        /// </summary>
        public void WriteRow(params object?[] rowData)
        {
            // The number of values must equal the number of columns; a mismatch throws before
            // anything is written, so no partial row is stored.
            if (rowData.Length != this.Columns.Count) { throw new RecordException(rowData, ColumnCount()); }
            for (int i = 0; i < rowData.Length; i++)
            {
                this.Columns[i].WriteValue(rowData[i]);
            }
        }

        /// <summary>
        /// Attempts to store a record with the given data in the underlaying columns nic same order as
        /// the columns were given. The amount of objects in 'rowData' must match the amount of columns
        /// the ColumnConnector has access to.
        /// Types dont matter since this method just calles the string TryParse Method
        /// </summary>
        public void WriteRow(params string?[] rowData)
        {
            if (rowData.Length != this.Columns.Count) { throw new RecordException(rowData, ColumnCount()); }
            for (int i = 0; i < rowData.Length; i++)
            {
                this.Columns[i].WriteValue(rowData[i]);
            }
        }

        /// <summary>
        /// Spreads the values of all the arrays over the columns in order: arrays of 2 and 3 values
        /// fill columns 0 to 4. No count check is made, so too many values make Columns[i] throw
        /// after the earlier values have been written.
        /// </summary>
        public void WriteRow(params object[][] rowdata)
        {
            int i = 0;
            foreach (var list in rowdata)
            {
                for (int j = 0; j < list.Length; j++)
                {
                    var col = Columns[i];
                    col.WriteValue(list[j]);
                    i++;
                }
            }
        }

        public void WriteRow(params string[][] rowdata)
        {
            int i = 0;
            foreach (var list in rowdata)
            {
                for (int j = 0; j < list.Length; j++)
                {
                    var col = Columns[i];
                    col.WriteValue(list[j]);
                    i++;
                }
            }
        }

        /// <summary>
        /// Changes the culture used for Date and Time columns. This applyes only to direct insert call or Datatable inserts.
        /// Does not change the culture used for auto detection.
        /// </summary>
        /// <param name="useCulture"></param>
        public void SetColumnHandlersCulture(CultureInfo useCulture)
        {
            if (this.Columns != null && this.Columns.Count > 0)
            {
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    if (this.Columns[i] is DateColumnHandler dateTime)
                    {
                        dateTime.SetCulture(useCulture);
                    }
                    
                    if(this.Columns[i] is DecimalColumnHandler dec)
                    {
                        dec.SetCulture(useCulture);
                    }
                }
            }
        }

        public void WriteRow(List<string?> rowdata)
        {
            if (rowdata.Count != this.Columns.Count) { throw new RecordException(rowdata, ColumnCount()); }
            for (int i = 0; i < rowdata.Count; i++)
            {
                this.Columns[i].WriteValue(rowdata[i]);
            }
        }

        public void WriteRow(List<object?> rowdata)
        {
            if (rowdata.Count != this.Columns.Count) { throw new RecordException(rowdata, ColumnCount()); }
            for (int i = 0; i < rowdata.Count; i++)
            {
                this.Columns[i].WriteValue(rowdata[i]);
            }
        }

        /// <summary>
        /// Simple same as writing a row of NULL/DBNull values to all underlaying ColumnHandlers. 
        /// </summary>
        public void WriteEmptyRow()
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                this.Columns[i].WriteValue(DBNull.Value);
            }
        }

        /// <summary>
        /// Each column gets a different buffer size, a prime times 1000, taken from a PrimeHelper
        /// starting at 10.
        /// </summary>
        public void StartWriting()
        {
            PrimeHelper ph = new PrimeHelper(10);
            foreach (var col in this.Columns)
            {
                col.StartWriting(ph.NextPrime() * 1000);
            }
        }

        /// <summary>
        /// Finalizes the insert.
        /// UseAsNew is rarely used and could break Table behaviour. It is only by direct inserting in DataColumnHandlers
        /// of merged tables that this method is used with 'true'
        /// </summary>
        public void FinishWriting(bool useAsNewDataSet)
        {
            foreach (var col in this.Columns)
            {
                col.FinishWriting(useAsNewDataSet);
            }
        }

        public void StartReading()
        {
            foreach (var col in this.Columns)
            {
                col.StartReading();
            }
        }

        public void FinishReading()
        {
            foreach (var col in this.Columns)
            {
                col.FinishReading();
            }
        }

        /// <summary>
        /// Return the amount of records in from the connected Columns.
        /// All Columns hosted in the given connector should have the same size, if somehow the case differs, the first columns record count (columnHandlers[0])
        /// is returned.
        /// </summary>
        public int Count()
        {
            // Zero columns mean zero rows; otherwise only the first column's row count is used.
            if (this.Columns.Count == 0) { return 0; }
            return this.Columns[0].Count();
        }

        /// <summary>
        /// Returns the amount of columns this ColumnConnector holds.
        /// </summary>
        public int ColumnCount()
        {
            return this.Columns.Count();
        }

        internal void CalcSortKeyLength()
        {
            foreach (var col in this.Columns)
            {
                // Only string columns need a sort key length computed before sort bytes are built.
                if (col is StringColumnHandler sch) { sch.CalcSortKeyLength(); }
            }
        }
        
        
        #region
        /// <summary>
        /// Retrives Read/Write/ReadWrite ColumnConnector on the specified ColumnHandlers
        /// </summary>
        public static ColumnConnector RequestColumns(DatabaseHandler database, string?[] colNames, Type[] types, string[]? dataFormats = null)
        {
            // colNames may contain nulls or duplicates; FindNames turns them into the final names,
            // one for each entry in order.
            BaseColumnHandler?[] cols = new BaseColumnHandler[colNames.Length];

            List<string> newNames = ColumnHelper.FindNames(colNames, []);

            // create columns
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = BaseColumnHandler.CreateColumnHandler(database, newNames[i], types[i], isOriginal: true);
                // When given, dataFormats must be at least as long as colNames.
                if (dataFormats != null) { cols[i].DataFormat = dataFormats[i]; }
            }

            return new ColumnConnector(cols);
        }

        /// <summary>
        /// Retrives a Read/Write/ReadWrite ColumnConnector on the specified ColumnHandlers
        /// </summary>
        public static ColumnConnector RequestColumns(DatabaseHandler database, string?[] colNames, Type type)
        {
            BaseColumnHandler?[] cols = new BaseColumnHandler[colNames.Length];

            List<string> newNames = ColumnHelper.FindNames(colNames, []);

            // create columns
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = BaseColumnHandler.CreateColumnHandler(database, newNames[i], type, isOriginal: true);
            }

            return new ColumnConnector(cols);
        }
        #endregion
        
        
        #region Wonderfull Ramblings - for some reason this outdated class has set operations

        /// <summary>
        /// Creates new, separate columns of the same handler types with every name prefixed
        /// "IMPRINT_"; no data is copied.
        /// </summary>
        public ColumnConnector RequestImprintOfColumns(DatabaseHandler database)
        {
            string?[] cols = GetColumnNames();
            string?[] colNames = new string[cols.Length];
            int i = 0;
            foreach (var c in cols)
            {
                colNames[i] = "IMPRINT_" + c;
                i++;
            }

            return RequestColumns(database, colNames, GetColumnTypes());
        }

        /// <summary>
        /// Combines two ColumnConnector dynamically
        /// </summary>
        public ColumnConnector Combine(ColumnConnector other)
        {
            List<BaseColumnHandler> connector = new List<BaseColumnHandler>();
            connector.AddRange(Columns);

            // Find a new unique names
            other.RenameColumns(ColumnHelper.FindNames(other.GetColumnNames().ToList(), Columns));

            connector.AddRange(other.Columns);

            return new ColumnConnector(connector);
        }

        /// <summary>
        /// Changes all the underlaying Columns, renames them according to the instructions given
        /// </summary>
        /// <param name="newNames"></param>
        public void RenameColumns(List<string> newNames)
        {
            int i = 0;
            foreach (var column in Columns)
            {
                // newNames must hold at least one name for each column, in column order.
                column.Rename(newNames[i]);
                i++;
            }
        }

        /// <summary>
        /// Combines two ColumnConnector, adding the columns of the other connector that are not yet present
        /// </summary>
        public ColumnConnector Union(ColumnConnector other)
        {
            List<BaseColumnHandler> connector = new List<BaseColumnHandler>();
            connector.AddRange(Columns);

            foreach (var column in other.Columns)
            {
                // Columns are compared by reference, so a different column object with the same
                // name is still added.
                if (!connector.Contains(column))
                {
                    connector.Add(column);
                }
            }

            return new ColumnConnector(connector);
        }

        /// <summary>
        /// Combines to ColumnConnector only containing columns that are present in both connectors
        /// </summary>
        public ColumnConnector Intersection(ColumnConnector other)
        {
            List<BaseColumnHandler> connector = new List<BaseColumnHandler>();

            foreach (var column in Columns)
            {
                if (other.Columns.Contains(column))
                {
                    connector.Add(column);
                }
            }

            return new ColumnConnector(connector);
        }

        /// <summary>
        /// Combines two ColumnConnector only containing Columns not present in both connectors
        /// </summary>
        public ColumnConnector Difference(ColumnConnector other)
        {
            List<BaseColumnHandler> connector = new List<BaseColumnHandler>();

            foreach (var column in Columns)
            {
                if (!other.Columns.Contains(column))
                {
                    connector.Add(column);
                }
            }

            foreach (var column in other.Columns)
            {
                if (!Columns.Contains(column))
                {
                    connector.Add(column);
                }
            }

            return new ColumnConnector(connector);
        }
        #endregion
        
    }


}
