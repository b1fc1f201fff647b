/*
 * Writes the table results of one app node into a new workbook, one sheet per table. Write
 * collects the TableReferenceResult items, reads each through a LayoutedTableReader, checks it
 * against the Excel limits, then appends a header row of text cells and one row per record built
 * by ValueCell. GetSheetName shares one set of used names across the whole loop so that the names
 * stay unique.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ApplicationLogic;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace auditAnalyzer.Data
{
    /// <summary>
    /// The Excel export of the ribbon: the tables of an app (with their layout) as sheets of one workbook.
    /// </summary>
    public static class ExcelTableExporter
    {
        /// <summary>
        /// Limits of an Excel sheet (the header takes one row).
        /// </summary>
        public const int MaxRows = 1_048_576;
        public const int MaxColumns = 16_384;

        /// <summary>
        /// Writes the workbook; false when the app has no table.
        /// </summary>
        public static bool Write(Project project, AppNodeHandler node, string targetFile)
        {
            var texts = ApplicationLogic.Application.LanguageHandler.AllText;
            List<TableReferenceResult> tables = node.App.Results.OfType<TableReferenceResult>().ToList();
            if (tables.Count == 0)
            {
                // Returns before SpreadsheetDocument.Create, so no target file is written when the
                // app has no table.
                return false;
            }

            using SpreadsheetDocument document = SpreadsheetDocument.Create(targetFile, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
            // Compares names case-insensitively, so "Data" and "data" count as the same name and
            // the second one gets a suffix.
            HashSet<string> sheetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            uint sheetId = 1;

            foreach (TableReferenceResult table in tables)
            {
                using LayoutedTableReader reader = new LayoutedTableReader(node, table, true);
                // The +1 counts the header row: 1,048,576 data rows become 1,048,577 sheet rows,
                // which is more than MaxRows and throws.
                if (reader.RowCount() + 1 > MaxRows)
                {
                    throw new OAException(string.Format(texts.Messages.Warnings.T1_TableTooBigForExcel, table.Name), 100);
                }
                if (reader.ColumnCount() > MaxColumns)
                {
                    throw new OAException(string.Format(texts.Messages.Errors.T2_ColumnCountExceedsExcelMaxColumnCount, reader.ColumnCount(), MaxColumns), 100);
                }

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);

                sheetData.AppendChild(new Row(reader.GetHeaders().Select(h => (OpenXmlElement)TextCell(h))));
                // Records are read in sequence with GetNextRecord, once per counted row, after the
                // single header row.
                for (int i = 0; i < reader.RowCount(); i++)
                {
                    sheetData.AppendChild(new Row(reader.GetNextRecord().Select(v => (OpenXmlElement)ValueCell(v))));
                }

                // Links the sheet entry to its worksheet part through the part's relationship id;
                // SheetId rises 1, 2, 3 in table order.
                sheets.AppendChild(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = sheetId++,
                    Name = GetSheetName(table.Name, sheetNames)
                });
            }
            workbookPart.Workbook.Save();
            return true;
        }

        /// <summary>
        /// A unique sheet name of at most 31 characters without the characters Excel refuses.
        /// </summary>
        private static string GetSheetName(string name, HashSet<string> used)
        {
            // A null name becomes "Table", and each of [ ] : * ? / \ becomes '_', so "Q1/Q2"
            // becomes "Q1_Q2".
            string clean = new string((name ?? "Table").Select(c => "[]:*?/\\".IndexOf(c) >= 0 ? '_' : c).ToArray());
            clean = clean.Length > 31 ? clean.Substring(0, 31) : clean;
            string result = clean;
            // Add returns false for a name already taken, so the loop tries _2, _3 and so on. A
            // second "Sales" becomes "Sales_2". A taken 31-character name is cut to 29 characters
            // so that "_2" still fits.
            for (int i = 2; !used.Add(result); i++)
            {
                string suffix = "_" + i;
                result = (clean.Length + suffix.Length > 31 ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
            }
            return result;
        }

        private static Cell TextCell(string text)
        {
            // An inline string keeps the text inside the cell, so the workbook needs no shared
            // string table.
            return new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text ?? string.Empty)) };
        }

        private static Cell ValueCell(object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    // Null and DBNull both give a cell with no value.
                    return new Cell();
                case bool b:
                    return new Cell { DataType = CellValues.Boolean, CellValue = new CellValue(b) };
                case byte or short or int or long or float or double or decimal:
                    // Uses the invariant culture so the decimal separator is always a dot, e.g.
                    // 1234.5, whatever the user's culture is.
                    return new Cell { DataType = CellValues.Number, CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)) };
                case DateTime d:
                    // Dates are written as text in a fixed format, not as numeric dates.
                    return TextCell(d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                default:
                    // Any other type is written as text formatted in the current culture.
                    return TextCell(Convert.ToString(value, CultureInfo.CurrentCulture));
            }
        }
    }
}
