/*
 * Reads one sheet of an OpenXML spreadsheet row by row with a forward-only SAX reader and turns
 * each cell into a typed value: text, long, decimal, bool or DateTime. The constructor opens the
 * file and records which cell style indices carry date formats. SelectSheet must run next, because
 * it sets the worksheet part, the column offset, the counts and the shared reader that
 * GetColumnHeaders and the Read methods advance. Shared strings are loaded on first use. Rows
 * missing from the sheet XML are returned as empty records one call at a time, and _GapCounter and
 * the held _CurrentRow carry that state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ApplicationLogic.Exceptions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NordaRa;

namespace ApplicationLogic.IOWrapper.Reader {
  public class OpenXMLReader : BaseExcelReader {
    private SpreadsheetDocument _Spreadsheet;
    private FileStream _FileStream;
    private WorkbookPart _WorkbookPart;
    private WorksheetPart _WorksheetPart;
    /// <summary>
    /// Forward-only reader over the selected sheet, created by SelectSheet. GetColumnHeaders and
    /// every Read method share its position, so each call continues where the last one stopped.
    /// </summary>
    private DocumentFormat.OpenXml.OpenXmlReader _Reader;
    /// <summary>
    /// Row already read from the sheet but not yet returned, because the empty records for a gap
    /// before it go out first.
    /// </summary>
    private Row _CurrentRow;
    /// <summary>
    /// Number of calls still owed for a gap before _CurrentRow is returned; the value 1 means the
    /// next call returns _CurrentRow itself.
    /// </summary>
    private int _GapCounter;
    private Dictionary<int, string> _SharedStrings;

    /// <summary>
    /// Loaded on first access through Init, so the shared string table is read only when a
    /// shared-string cell is met.
    /// </summary>
    private Dictionary<int, string> SharedStrings {
      get {
        if (_SharedStrings == null) {
          Init();
        }
        return _SharedStrings;
      }
    }

    /// <summary>
    /// Positions in the stylesheet's cell format list whose number format is a date; a cell's
    /// StyleIndex is looked up here.
    /// </summary>
    private HashSet<uint> _DateStyleIds;
    /// <summary>
    /// Column position of the sheet's left edge, subtracted from cell positions so the first used
    /// column lands at index 0 in headers and records.
    /// </summary>
    private int XOffset;
    protected int _RecordCount;

    public override int RecordCount {
      get { return _RecordCount; }
    }

    /// <summary>
    /// Lower-case substrings that mark a custom number format code as a date or time. A code
    /// matches when it contains any one of them, so "yyyy-mm-dd" matches through "yyyy".
    /// </summary>
    readonly List<string> DateTimePatterns = new List<string>
      { "[ss]", "[mm]", "[h]", "am/pm", "a/p", "h:m", "m:s", "mmmmm", "mmmm", "mmm", "mm", "dddd", "ddd", "dd", "yyyy", "yy", "ss", "m-d", "m/d", "m.d", "d-y", "d/y", "d.y", "d-m", "d/m", "d.m", "m-y", "m/y", "m.y" };

    /// <summary>
    /// Built-in number format ids treated as dates. Only the keys are read; the text values are
    /// never used.
    /// </summary>
    readonly Dictionary<uint, string> DateFormatDictionary = new Dictionary<uint, string>
      { { 14, "mm-dd-yy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" }, { 18, "h:mm AM/PM" }, { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" }, { 22, "m/d/yy h:mm" }, { 27, "depends_on_culture" }, { 28, "depends_on_culture" }, { 29, "depends_on_culture" }, { 30, "depends_on_culture" }, { 31, "depends_on_culture" }, { 32, "depends_on_culture" }, { 33, "depends_on_culture" }, { 34, "depends_on_culture" }, { 35, "depends_on_culture" }, { 36, "depends_on_culture" }, { 50, "depends_on_culture" }, { 51, "depends_on_culture" }, { 52, "depends_on_culture" }, { 53, "depends_on_culture" }, { 54, "depends_on_culture" }, { 55, "depends_on_culture" }, { 56, "depends_on_culture" }, { 57, "depends_on_culture" }, { 58, "depends_on_culture" } };

    public OpenXMLReader(string fileName, bool hasHeaderRecord, string password = null) : base(fileName, hasHeaderRecord, password) {
      FileName = fileName;
      // FileShare.ReadWrite lets the file be read while another program has it open. The stream is
      // opened read-only; the document does not close it, so Dispose does.
      _FileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      // If the package cannot be opened, the stream is closed before rethrowing, since no Dispose
      // call follows a failed constructor.
      try {
        _Spreadsheet = SpreadsheetDocument.Open(_FileStream, false);
      } catch {
        _FileStream.Dispose();
        throw;
      }
      _WorkbookPart = _Spreadsheet.WorkbookPart;
      // Runs once here, so date detection uses only the patterns present at construction; patterns
      // added later through AddDateTimeSearchPattern do not change _DateStyleIds.
      FindDateStyleIndices();
    }

    /// <summary>
    /// Blank input is ignored. The pattern is trimmed and lower-cased to match the lowered format
    /// codes it is compared with, and a pattern already listed is not added twice.
    /// </summary>
    public void AddDateTimeSearchPattern(string ptn) {
      if (string.IsNullOrWhiteSpace(ptn)) return;
      if (DateTimePatterns != null) {
        string dtPattern = ptn.Trim().ToLower();
        if (!DateTimePatterns.Contains(dtPattern)) {
          DateTimePatterns.Add(dtPattern);
        }
      }
    }

    /// <summary>
    /// Finds the custom format with the given id and returns true when its trimmed, lower-cased
    /// code contains any DateTimePatterns entry. It returns false when the workbook has no custom
    /// formats, no entry with that id, or a blank code.
    /// </summary>
    private bool IsNumberFormatDateTime(uint numFormatId) {
      if (_WorkbookPart.WorkbookStylesPart?.Stylesheet?.NumberingFormats == null) {
        return false;
      }

      foreach (NumberingFormat f in _WorkbookPart.WorkbookStylesPart?.Stylesheet?.NumberingFormats) {
        if (f.NumberFormatId.Value != numFormatId || String.IsNullOrWhiteSpace(f.FormatCode)) {
          continue;
        }
        string sFormCode = f.FormatCode.Value.Trim().ToLower();
        foreach (string sPtn in DateTimePatterns) {
          if (sFormCode.Contains(sPtn)) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Walks the cell formats in order, keeping i equal to each entry's position, because a cell's
    /// StyleIndex refers to that position. An entry counts as a date style only when it applies a
    /// number format and that format's id is a built-in date id or a custom date code.
    /// </summary>
    private void FindDateStyleIndices() {
      _DateStyleIds = new HashSet<uint>();

      if (_WorkbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats == null) {
        return;
      }

      uint i = 0;
      foreach (CellFormat item in _WorkbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats) {
        // Skipped entries still advance i, so later positions stay aligned.
        if (item.FormatId == null || !item.NumberFormatId.HasValue) {
          i++;
          continue;
        }
        uint formatId = item.NumberFormatId ?? 0;
        bool applyFormat = item.ApplyNumberFormat ?? false;
        if (applyFormat) {
          if (DateFormatDictionary.ContainsKey(formatId) || IsNumberFormatDateTime(formatId)) {
            _DateStyleIds.Add(i);
          }
        }
        i++;
      }
    }

    /// <summary>
    /// Finds the sheet by exact, case-sensitive name, reads its dimensions, then opens the shared
    /// reader at the start of that sheet.
    /// </summary>
    public override void SelectSheet(string sheetName) {
      NordaRa.Logging.TraceEnterMethods();
      SheetName = sheetName;
      string currentSheetId = null;

      foreach (Sheet sheetEntry in _WorkbookPart.Workbook.Sheets) {
        if (sheetEntry.Name.Value == SheetName) {
          currentSheetId = sheetEntry.Id.Value;
          break;
        }
      }

      if (currentSheetId == null) {
        throw new OAException($"Sheet '{SheetName}' could not be found in file: {FileName}", 100, null);
      }

      _WorksheetPart = _WorkbookPart.GetPartById(currentSheetId) as WorksheetPart;
      DetectTableDimensions(_WorksheetPart);
      _Reader = DocumentFormat.OpenXml.OpenXmlReader.Create(_WorksheetPart);
      NordaRa.Logging.TraceLeaveMethods();
    }

    /// <summary>
    /// Scans with a separate reader only as far as the dimension element, leaving the shared reader
    /// untouched; a sheet without that element throws. With xLeft 1 and xRight 4, ColumnCount is 4;
    /// with yTop 1 and yBottom 10, RecordCount is 10, counting every row in the range, header
    /// included.
    /// </summary>
    private void DetectTableDimensions(WorksheetPart sheet) {
      using (DocumentFormat.OpenXml.OpenXmlReader reader = DocumentFormat.OpenXml.OpenXmlReader.Create(sheet)) {
        string dimensions = null;
        while (reader.Read()) {
          if (reader.LocalName == "dimension") {
            dimensions = (reader.LoadCurrentElement() as SheetDimension).Reference;
            break;
          }
        }

        if (dimensions == null) {
          throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_SheetDimensionsMissing, 100, null);
        }

        CalculateDimensions(dimensions, out int xLeft, out int yTop, out int xRight, out int yBottom);
        XOffset = xLeft;
        ColumnCount = (xRight - xLeft) + 1;
        _RecordCount = (yBottom - yTop) + 1;
      }
    }

    /// <summary>
    /// Counts row start elements with its own reader, so the shared read position is kept. The
    /// counter starts at -1, so the first row is not counted, and once more than count rows follow
    /// it, count itself is returned. With count 10 the scan stops at the twelfth row and returns
    /// 10; a sheet with five rows returns 4.
    /// </summary>
    [Obsolete("Only for compatibility with older versions. Use Property RecordCount instead")]
    public int RecordCountMin(int count) {
      int i = -1;

      using (DocumentFormat.OpenXml.OpenXmlReader reader = DocumentFormat.OpenXml.OpenXmlReader.Create(_WorksheetPart)) {
        while (reader.Read()) {
          if ((reader.ElementType == typeof(Row)) && reader.IsStartElement) {
            i++;
            if (count < i) {
              return count;
            }
          }
        }
      }

      return i;
    }

    /// <summary>
    /// Releases in reverse order of opening: the sheet reader, the document, then the stream the
    /// document was opened over.
    /// </summary>
    public override void Dispose() {
      NordaRa.Logging.TraceEnterMethods();
      _Reader?.Dispose();
      _Spreadsheet?.Dispose();
      _FileStream?.Dispose();
      NordaRa.Logging.TraceLeaveMethods();
    }

    private void Init() {
      NordaRa.Logging.TraceEnterMethods();
      LoadSharedStringsIntoDictionarySax();
      NordaRa.Logging.TraceLeaveMethods();
    }

    private void LoadSharedStringsIntoDictionarySax() {
      // create the dictionary that will store all shared strings
      _SharedStrings = new Dictionary<int, string>();

      using (DocumentFormat.OpenXml.OpenXmlReader reader = DocumentFormat.OpenXml.OpenXmlReader.Create(_WorkbookPart.GetPartsOfType<SharedStringTablePart>().First())) {
        int i = 0;
        while (reader.Read()) {
          if (reader.ElementType == typeof(SharedStringItem)) {
            SharedStringItem item = reader.LoadCurrentElement() as SharedStringItem;
            // Shared strings are numbered by their order in the table. A rich-text item with runs
            // and no plain text is stored as the text of its runs.
            _SharedStrings.Add(i++, item.Text != null ? item.Text.Text : string.Concat(item.Elements<Run>().Select(r => r.Text?.Text)));
          }
        }
      }
    }

    /// <summary>
    /// Advances the shared reader to the first row and consumes it as the header, so this call must
    /// follow SelectSheet and precede the record reads; it sets _CurrentRecord to 1 for the gap
    /// counting that follows. Each header goes to its cell's column minus XOffset, runs of
    /// whitespace become one space, and a blank or absent header becomes COLUMN_ plus its index,
    /// e.g. COLUMN_2 for the third column. If the sheet has no row, the list holds ColumnCount
    /// nulls.
    /// </summary>
    public override List<string> GetColumnHeaders() {
      Regex rgx = new Regex(@"\s+");
      string[] ret = new string[ColumnCount];
      while (_Reader.Read()) {
        if (_Reader.ElementType == typeof(Row)) {
          if (_Reader.LoadCurrentElement() is Row row) {
            _CurrentRecord = 1;
            int colPosition = 0;
            foreach (Cell cell in row.Elements<Cell>()) {
              colPosition = ColumnPositionFromCellReference(cell.CellReference) - XOffset;
              object val = GetCellValue(cell) ?? $"COLUMN_{colPosition}";
              if (val != null) {
                ret[colPosition] = rgx.Replace(val.ToString(), " ").Trim();
              } else {
                ret[colPosition] = "";
              }
            }

            for (int i = 0; i < ret.Length; i++) {
              if (string.IsNullOrWhiteSpace(ret[i])) {
                ret[i] = $"COLUMN_{i}";
              }
            }

            break;
          }
        }
      }

      return new List<string>(ret);
    }

    /// <summary>
    /// Returns one row as values indexed by absolute column position, without subtracting XOffset.
    /// The list runs from position 0 up to the row's last cell, with nulls where cells are absent.
    /// Gap rows, a row with no cells and the end of the sheet all give null, and duplicate
    /// positions keep the first cell through TryAdd.
    /// </summary>
    public List<object> ReadLineObjectList() {
      List<object> lstResult = new List<object>();
      Dictionary<int, object> dictDataPerColumn = new Dictionary<int, object>();
      // The gap has been paid out, so the row held since the gap was found is returned now.
      if (_GapCounter == 1) {
        _GapCounter = 0;
        _CurrentRecord++;
        int maxColumn = int.MinValue;

        foreach (Cell cell in _CurrentRow.Elements<Cell>()) {
          int i = ColumnPositionFromCellReference(cell.CellReference);
          maxColumn = Math.Max(maxColumn, i);
          dictDataPerColumn.TryAdd(i, GetCellValue(cell));
        }

        for (int i = 0; i <= maxColumn; i++) {
          if (dictDataPerColumn.ContainsKey(i)) {
            lstResult.Add(dictDataPerColumn[i]);
          } else {
            // Fill with null for missing columns
            lstResult.Add(null);
          }
        }
        dictDataPerColumn.Clear();
        dictDataPerColumn = null;
        if (lstResult.Count == 0) {
          return null;
        } else {
          return lstResult;
        }
      }

      if (_GapCounter > 0) {
        _GapCounter--;
        _CurrentRecord++;
        return null;
      }

      while (_Reader.Read()) {
        if (_Reader.ElementType == typeof(Row)) {
          _CurrentRecord++;
          _CurrentRow = _Reader.LoadCurrentElement() as Row;
          IEnumerable<Cell> cells = _CurrentRow.Elements<Cell>();
          if (!cells.Any()) {
            return null;
          }

          // The row number comes from the first cell's reference, because rows missing from the
          // XML leave no element to count. If index is 5 while _CurrentRecord has just become 2,
          // _GapCounter becomes 3 and this call returns the empty record for row 2. The next two
          // calls return rows 3 and 4 as empty and bring the counter down to 1, and the call after
          // that returns the held row 5.
          int index = RowPositionFromCellReference(cells.ElementAt(0).CellReference) + 1;


          if (index > _CurrentRecord) {
            _GapCounter = index - _CurrentRecord;
            return null;
          }

          int maxColumn = int.MinValue;
          foreach (Cell cell in cells) {
            int i = ColumnPositionFromCellReference(cell.CellReference);
            maxColumn = Math.Max(maxColumn, i);
            dictDataPerColumn.TryAdd(i, GetCellValue(cell));
          }

          // Fill to max column index if needed
          for (int i = 0; i <= maxColumn; i++) {
            if (dictDataPerColumn.ContainsKey(i)) {
              lstResult.Add(dictDataPerColumn[i]);
            } else {
              // Fill with null for missing columns
              lstResult.Add(null);
            }
          }
          dictDataPerColumn.Clear();
          dictDataPerColumn = null;
          break;
        }
      }

      if (lstResult.Count == 0) {
        return null;
      } else {
        return lstResult;
      }
    }
    /// <summary>
    /// Placed between the cell texts by ReadLine.
    /// </summary>
    public string TextColumnSeparator { get; set; }

    /// <summary>
    /// Joins the text of each cell in document order with TextColumnSeparator, so absent cells
    /// leave no empty slot and later values shift left. Null values join as empty text. Gap rows
    /// and the end of the sheet give an empty string, and a row element with no cells gives null.
    /// </summary>
    public override string ReadLine() {
      List<string> ret = new List<string>();
      if (_GapCounter == 1) {
        _GapCounter = 0;
        _CurrentRecord++;
        foreach (Cell cell in _CurrentRow.Elements<Cell>()) {
          ret.Add(GetCellValue(cell)?.ToString());
        }
        return string.Join(TextColumnSeparator, ret);
      }

      if (_GapCounter > 0) {
        _GapCounter--;
        _CurrentRecord++;
        return string.Join(TextColumnSeparator, ret);
      }

      while (_Reader.Read()) {
        if (_Reader.ElementType == typeof(Row)) {
          _CurrentRecord++;
          _CurrentRow = _Reader.LoadCurrentElement() as Row;
          IEnumerable<Cell> cells = _CurrentRow.Elements<Cell>();
          if (!cells.Any()) {
            return null;
          }

          int index = RowPositionFromCellReference(cells.ElementAt(0).CellReference) + 1;

          if (index > _CurrentRecord) {
            _GapCounter = index - _CurrentRecord;
            return string.Join(TextColumnSeparator, ret);
          }

          foreach (Cell cell in cells) {
            ret.Add(GetCellValue(cell)?.ToString());
          }

          break;
        }
      }

      return string.Join(TextColumnSeparator, ret);
    }

    /// <summary>
    /// Fills an array of ColumnCount slots by column position minus XOffset, so every record has
    /// the same length, with nulls where cells are absent. Gap rows come back as all-null lists of
    /// that length, and a row element with no cells and the end of the sheet give null.
    /// </summary>
    public override List<object> ReadNextRecord() {
      object[] rec = new object[ColumnCount];

      if (_GapCounter == 1) {
        _GapCounter = 0;
        _CurrentRecord++;
        return GetValuesFromCurrentRow(in rec);
      }

      if (_GapCounter > 0) {
        _GapCounter--;
        _CurrentRecord++;
        return rec.ToList();
      }

      while (_Reader.Read()) {
        if (_Reader.ElementType == typeof(Row)) {
          _CurrentRecord++;
          _CurrentRow = _Reader.LoadCurrentElement() as Row;
          IEnumerable<Cell> cells = _CurrentRow.Elements<Cell>();
          if (!cells.Any()) {
            return null;
          }

          int index = RowPositionFromCellReference(cells.ElementAt(0).CellReference) + 1;

          if (index > _CurrentRecord) {
            _GapCounter = index - _CurrentRecord;
            return rec.ToList();
          }

          return GetValuesFromCurrentRow(in rec);
        }
      }

      return null;
    }

    /// <summary>
    /// Cells that land at or beyond ColumnCount after the offset are dropped. The array is filled
    /// in place, and ToList then builds the returned list from it.
    /// </summary>
    private List<object> GetValuesFromCurrentRow(in object[] record) {
      foreach (Cell cell in _CurrentRow.Elements<Cell>()) {
        int i = ColumnPositionFromCellReference(cell.CellReference.Value) - XOffset;
        if (i < record.Length) {
          record[i] = GetCellValue(cell);
        }
      }

      return record.ToList();
    }

    /// <summary>
    /// Takes the cell's kind from its data type, with an absent type meaning number as in the
    /// OpenXML format, then returns the value as the matching .NET type.
    /// </summary>
    private object GetCellValue(Cell cell) {
      CellValues cellType = cell.DataType ?? CellValues.Number;
      // Inline strings keep their text in a child element rather than in the cell value, so they
      // are handled before the null-value check.
      if (cellType == CellValues.InlineString) {
        return cell.InlineString?.InnerText;
      }

      if (cell.CellValue == null) {
        return null;
      }

      // A plain number with a date style is read as a date, since date cells are stored as
      // numbers.
      if (cellType == CellValues.Number) {
        if (cell.StyleIndex != null && _DateStyleIds.Contains((uint)cell.StyleIndex)) {
          cellType = CellValues.Date;
        }
      }

      if (cellType == CellValues.String) {
        return cell.CellValue?.Text;
      }

      if (cellType == CellValues.SharedString) {
        // The value is the item's position in the shared string table, which matches the keys
        // given in LoadSharedStringsIntoDictionarySax.
        int ssid = int.Parse(cell.CellValue.Text);
        return SharedStrings[ssid];
      }

      // Serial day numbers are added to 1 January 1900 less 2 days, which matches spreadsheet
      // serials from March 1900 on: serial 61 gives 1900-01-01 plus 59 days, i.e. 1 March 1900. A
      // whole number goes through the int branch, while a fraction keeps the time of day, so 61.5
      // is noon.
      if (cellType == CellValues.Date) {
        if (cell.CellValue.TryGetInt(out int i)) {
          return new DateTime(1900, 1, 1).AddDays(i - 2);
        }

        if (cell.CellValue.TryGetDouble(out double dt)) {
          return new DateTime(1900, 1, 1).AddDays(dt - 2);
        }

        // Values that are not serial numbers are tried as date text before the raw text is
        // returned.
        if (cell.CellValue.TryGetDateTime(out DateTime dtNew)) {
          return dtNew;
        }

        if (DateTime.TryParse(cell.CellValue?.Text, out DateTime dt2)) {
          return dt2;
        }

        return cell.CellValue?.Text;
      }

      if (cellType == CellValues.Boolean) {
        if (cell.CellValue.TryGetBoolean(out bool b)) {
          return b;
        }
        return cell.CellValue?.Text;
      }

      // Whole numbers that fit an int are widened to long, and other numbers become decimal so
      // their decimal digits are kept exactly; a value that neither accepts is returned as its
      // text.
      if (cellType == CellValues.Number) {
        if (cell.CellValue.TryGetInt(out int i)) {
          return (long)i;
        }

        if (cell.CellValue.TryGetDecimal(out decimal i2)) {
          return i2;
        }

        if (cell.CellValue.TryGetDouble(out double d1) && cell.CellValue.TryGetDecimal(out decimal d2)) {
          return d2;
        }

        return cell.CellValue?.Text;
      }

      return null;
    }
  }
}
