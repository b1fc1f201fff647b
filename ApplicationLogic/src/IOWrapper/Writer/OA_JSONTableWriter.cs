/*
 * Copies a referenced table into a JSON file. It reads the table with LayoutedTableReader and
 * passes the headers, column types, row count and every row to JSONTableWriter. The Write
 * overloads differ only in which task receives progress events and, for the data provider
 * overload, whether its database can cancel the copy between rows. RowsWritten and ColsWritten
 * report the last run.
 */
using System;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using ApplicationLogic.Apps.DataProviders;
using System.IO;
using System.Text;

namespace ApplicationLogic.IOWrapper.Writer
{
    /// <summary>
    /// Facade that links a LayoutedTableReader directly with a JSONTableWriter
    /// </summary>
    public sealed class OA_JSONTableWriter : IDisposable
    {
        public int RowsWritten { get; private set; }
        public int ColsWritten { get; private set; }

        private readonly TableReferenceResult _tblRes;
        private readonly Project _project;
        private readonly string _targetFile;

        public OA_JSONTableWriter(TableReferenceResult tblRes, Project project, string targetFile)
        {
            _tblRes = tblRes;
            _project = project;
            _targetFile = targetFile;
        }

        public string Write(NonCancelableFunctionTask<string> task = null) => WriteCore(task);

        public string Write(CancelableFunctionTask<string> task = null) => WriteCore(task);

        public string Write(BaseDataProvider poHost) => WriteCore(poHost.ExecutingTask, poHost);

        private string WriteCore(BaseTask task, BaseDataProvider poHost = null)
        {
            RowsWritten = 0;
            ColsWritten = 0;

            // Both using declarations dispose at method exit, after the File.Exists check, so the
            // JSON footer is written only as WriteCore returns.
            using var tableReader = new LayoutedTableReader(_tblRes.PropRef.GetReferencedNode(_project), _tblRes, true); 

            ColsWritten = tableReader.ColumnCount();

            using var writer = new JSONTableWriter(_targetFile, System.Text.Encoding.UTF8);
            writer.WriteHeader(tableReader.GetHeaders(), tableReader.GetColumnDataTypes(), tableReader.RowCount());

            DateTime start = DateTime.Now;
            for (int iRow = 0; iRow < tableReader.RowCount(); iRow++)
            {
                // On cancellation the loop stops early, leaving fewer rows in the file than the
                // rowCount in its header. RowsWritten holds the actual number.
                if (poHost != null && poHost.Database != null && poHost.Database.CancelCallback(iRow, iRow, tableReader.RowCount(), start)) { break; }
                task?.RaiseProgressEvent(iRow, iRow, tableReader.RowCount(), start);

                writer.WriteRecord(tableReader.GetNextRecord());
                RowsWritten++;
            }

            if (File.Exists(_targetFile) == false) { return null; }
            return _targetFile;
        }

        public void Dispose()
        {
        }
    }
}
