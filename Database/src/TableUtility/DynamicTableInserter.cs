/*
 * Inserts rows into a table whose column types are not known in advance. SetHeaders must come
 * first; it fixes the column count and starts a row type detector. Records are then buffered and
 * fed to the detector until it finishes or TypeDetectionDepth rows have arrived. At that point the
 * columns are created with the detected types, a connector is opened, the buffer is written out,
 * and every later record goes straight to the connector. FinishInserting flushes a buffer that
 * never reached that point and closes the connector.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Database.TableUtility
{
    public class DynamicTableInserter : BaseTableInserter
    {
        public DateTime StartTime;
        public TableHandler Table { get; private set; }
        public int TypeDetectionDepth { get; set; }
        public int ColumnCount { get; private set; }
        public bool StringRecords { get; set; } = false;
        /// <summary>
        /// Handed to the detector at SetHeaders; also sets number-column formats and the connector
        /// handlers' culture.
        /// </summary>
        private CultureInfo Culture;

        /// <summary>
        /// Holds records until the columns exist. It is set to null after the flush, which
        /// FinishInserting uses to tell whether a flush is still due.
        /// </summary>
        private List<List<object>> _RecordBuffer;
        private RowTypeDetector RowTypeDetector;
        private string[] _Headers;
        private ColumnConnector? Connector;

        public DynamicTableInserter(TableHandler table, bool recordsAsText, int detectionDepth = 100, bool emptyAsNull = false) : this(table, recordsAsText, CultureInfo.CurrentCulture, detectionDepth, emptyAsNull)
        { }

        public DynamicTableInserter(TableHandler table, bool recordsAsText, CultureInfo cultInf, int detectionDepth = 100, bool emptyAsNull = false)
        {
            Table = table;
            TypeDetectionDepth = detectionDepth;
            EmptyAsNull = emptyAsNull;
            InsertedRows = 0;
            StringRecords = recordsAsText;

            _RecordBuffer = new List<List<object>>();
            Culture = cultInf;
        }

        public void SetHeaders(List<string> headers)
        {
            _Headers = headers.ToArray();
            ColumnCount = _Headers.Length;

            RowTypeDetector = new RowTypeDetector(ColumnCount, StringRecords, TypeDetectionDepth);
            RowTypeDetector.SetCulture(Culture);
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Needs SetHeaders first, since the detector is created there.
        /// </summary>
        public void SetTypeManual(int index, Type type)
        {
            RowTypeDetector.SetTypeManual(index, type);
        }

        /// <summary>
        /// The detector keeps the culture it received in SetHeaders; this call affects number
        /// columns created at the flush and the open connector.
        /// </summary>
        public void SetCulture(CultureInfo info)
        {
            Culture = info;
            Connector?.SetColumnHandlersCulture(info);
        }

        /// <summary>
        /// While buffering, the result is always false and the record length must equal the header
        /// count. Once the connector exists, the result is whatever the database's cancel callback
        /// returns.
        /// </summary>
        public override bool InsertRecord(List<object?> record)
        {
            if (_Headers is null)
                throw new Exception("Headers are not set");

            // Whitespace-only strings are replaced by null in the caller's own list.
            if (EmptyAsNull)
            {
                int c = 0;
                for (int i = 0; i < record.Count; i++)
                {
                    if (record[i] is string str && string.IsNullOrWhiteSpace(str))
                        record[i] = null;
                    else
                        c++;
                }
            }

            if (Connector != null)
            {
                if (StringRecords)
                {
                    var tmp = new List<string>();
                    for (int i = 0; i < record.Count; i++)
                        tmp.Add(record[i]?.ToString()!);

                    Connector.WriteRow(tmp);
                    InsertedRows++;
                    return Table.Database.CancelCallback(InsertedRows, InsertedRows, -1, StartTime);
                }
                else
                {
                    Connector.WriteRow(record);
                    InsertedRows++;
                    return Table.Database.CancelCallback(InsertedRows, InsertedRows, -1, StartTime);
                }
            }
            else
            {
                if (record.Count != ColumnCount)
                    throw new ArgumentException($"Record length: {record.Count} is not equal to the amount of Columns: {ColumnCount}");

                _RecordBuffer.Add(record);
                InsertedRows++;
                RowTypeDetector.DetectTypes(record);

                // With depth 100 and a detector that never finishes, the flush happens on the
                // 100th record.
                if (RowTypeDetector.Finished || InsertedRows >= TypeDetectionDepth)
                {
                    WriteBufferToTable();
                    return false;
                }

                return false;
            }
        }

        private void WriteBufferToTable()
        {
            var types = RowTypeDetector.GetDetectedTypes();

            int count = 0;

            // Just for sanatizing the names
            List<string> updatedNames = ColumnHelper.FindNames(_Headers, Table.GetAllColumns());
            foreach (Type type in types)
            {
                var col = Table.CreateColumn(updatedNames[count], Columns.BaseColumnHandler.GetCorrespondingColumnHandler(type));
                // Stores the group separator followed by the decimal separator, for example ",."
                // under en-US.
                if (col is Columns.NumberColumnHandler)
                    col.DataFormat = Culture.NumberFormat.NumberGroupSeparator + Culture.NumberFormat.NumberDecimalSeparator;
                count++;
            }

            // Start writing
            Connector = Table.GetColumnConnector(Array.Empty<string>());
            Connector.SetColumnHandlersCulture(Culture);
            Connector.StartWriting();

            for (int i = 0; i < _RecordBuffer.Count; i++)
            {
                List<object> record = _RecordBuffer[i];

                if (StringRecords)
                {
                    var tmp = new List<string>();
                    for (int j = 0; j < record.Count; j++)
                        tmp.Add(record[j]?.ToString()!);

                    Connector.WriteRow(tmp);
                }
                else
                {
                    Connector.WriteRow(record);
                }
            }

            // Reports progress once for all buffered rows together.
            Table.Database.CancelCallback(InsertedRows, InsertedRows, -1, StartTime);

            _RecordBuffer.Clear();
            _RecordBuffer = null;
        }

        public void FinishInserting()
        {
            // Writing is finished as successful only when the final flush did not throw; the
            // connector is cleared either way.
            var success = false;
            try
            {
                // Process the queue if detection is not complete
                if (_RecordBuffer != null)
                    WriteBufferToTable();

                success = true;
            }
            finally
            {
                Connector?.FinishWriting(success);
                Connector = null;
            }
        }

        /// <summary>
        /// Closes a connector left open when FinishInserting was not called, ignoring any error.
        /// </summary>
        ~DynamicTableInserter()
        {
            try
            {
                Connector?.FinishWriting(true);
            }
            catch (Exception)
            {
            }
        }
    }
}
