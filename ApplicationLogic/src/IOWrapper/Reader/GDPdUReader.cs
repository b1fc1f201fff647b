/*
 * Reads a GDPdU export directory and exposes its tables as names, DataTable schemas, preview
 * tables and configured CSV readers. The constructor runs LoadIndex, which requires exactly one
 * index.xml in the directory and builds one table description for each Table/URL entry in it. Each
 * description loads the index again by path and runs XPath queries keyed on that URL to collect
 * its separators, text encoding, rows to skip and typed columns. Every public query finds its
 * description through GetTableInfo by display name. GetTableReader then pairs those settings with
 * a file path that must stay inside the directory.
 */
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.Exceptions;
using NLog;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace ApplicationLogic.IOWrapper.Reader {
	public class GDPdUReader {
		/// <summary>
		/// Per-table parsing settings. The fields hold defaults until the index overrides them, and
		/// all of them are fixed once the constructor returns.
		/// </summary>
		private readonly struct GDPdUTableInfo {
			public readonly string TableFileName;
			public readonly string TableName;
			public readonly string DecimalSymbol;
			public readonly string ThousandSymbol;
			public readonly bool VariableLength;
			public readonly string DelimiterChar;
			public readonly char TextQualifierChar;
			public readonly string TextDelimitedBy;
			public readonly string TextEncoding;
			public readonly long SkipRows;
			public readonly List<GDPdUColumnInfo> ColumnInfos;

			public readonly struct GDPdUColumnInfo {
				public readonly string ColumnName;
				public readonly Type ColumnType;
				public readonly string Format;

				public GDPdUColumnInfo(string name, Type type, string format) {
					ColumnName = name;
					ColumnType = type;
					// .NET custom date formats need lowercase day and year letters, so
					// "DD.MM.YYYY" becomes "dd.MM.yyyy"; "MM" is left unchanged because it means
					// month.
					Format = format?.Replace("DD", "dd")?.Replace("YY", "yy");
					if (string.IsNullOrEmpty(Format)) {
						if (ColumnType == typeof(DateTime)) {
							Format = "dd.MM.yyyy";
						}

						if (ColumnType == typeof(long) || ColumnType == typeof(decimal)) {
							// A numeric format is the thousands symbol followed by the decimal
							// symbol, so ".," means "." groups thousands and "," marks decimals.
							Format = ".,";
						}
					}
				}
			}

			/// <summary>
			/// psTableName is the text of a Table/URL element, and every query below selects the
			/// Table whose URL equals it.
			/// </summary>
			public GDPdUTableInfo(string psGDPdUIndexPath, string psTableName) {
				/* Default-Werte */
				DecimalSymbol = ",";
				ThousandSymbol = ".";
				VariableLength = true;
				DelimiterChar = ";";
				TextQualifierChar = '\x22';
				TextDelimitedBy = "CHAR";
				TextEncoding = "Latin1";
				SkipRows = 0;

				TableFileName = psTableName;

                System.Xml.XPath.XPathDocument xpathDocument = new(psGDPdUIndexPath);
                System.Xml.XPath.XPathNavigator xpathHelper = xpathDocument.CreateNavigator();

				/* Lese BasisTabellenNamen */
				TableName = "";
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/Name")) {
					TableName = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/Name", "");
				}

				// When Name is missing or blank, the URL itself becomes the display name that
				// GetTables lists and GetTableInfo matches.
				if (string.IsNullOrWhiteSpace(TableName)) {
					if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/URL")) {
						TableName = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/URL", "");
					}
				}

				/* Encoding für Schlüsseltabelle bestimmen */
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//ANSI")) {
					TextEncoding = "Latin1";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//Macintosh")) {
					TextEncoding = "macintosh";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//OEM")) {
					TextEncoding = "ibm850";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//UTF32")) {
					TextEncoding = "UTF-32";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//UTF16")) {
					TextEncoding = "Unicode";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//UTF8")) {
					TextEncoding = "UTF-8";
				}
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']//UTF7")) {
					TextEncoding = "UTF-7";
				}

				/* bestimme die Zeile, ab der der eigentliche Datenbestand beginnt */
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/Range")) {
					// Range/From is 1-based, so From=3 gives SkipRows 2, skipping the first two
					// lines. If From is 0, 1 or missing, the Range element's own value is tried
					// instead; a non-numeric value makes Convert.ToInt64 throw.
					SkipRows = Convert.ToInt64(XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/Range/From", "0"));
					if (SkipRows > 0) {
						SkipRows -= 1;
					}

					if (SkipRows == 0) {
						SkipRows = Convert.ToInt64(XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/Range", "0"));
						if (SkipRows > 0) {
							SkipRows -= 1;
						}
					}
				}

				/* bestimme den Separator für Kommazahlen */
				DecimalSymbol = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/DecimalSymbol", ",");
				if (DecimalSymbol == "") {
					DecimalSymbol = ",";
				}

				/* bestimme den Separator für Tausenderstellen */
				ThousandSymbol = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/DigitGroupingSymbol|//DataSet//Table[URL = '{psTableName}']/ThousandsSeperator", "");
				// A missing thousands symbol falls back to ".", or to "," when the decimal symbol is
				// already ".", so both separators never default to the same character.
				if (ThousandSymbol == "") {
					ThousandSymbol = DecimalSymbol != "." ? "." : ",";
				}

				/* Variable Length Flag */
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/VariableLength")) {
					// Without a VariableLength element the table gets TextDelimitedBy "NONE", and
					// the delimiter and qualifier keep their defaults.
					VariableLength = true;
				}
				else {
					VariableLength = false;
				}

				/* wenn Textdateien mit variablen Spalten - bestimme den Texttrenner, und den Spaltentrenner */
				if (VariableLength) {
					if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/VariableLength/TextEncapsulator")) {
						string s = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/VariableLength/TextEncapsulator", "");
						// An empty encapsulator becomes NUL as the qualifier character;
						// Convert.ToChar requires a string of exactly one character.
						s = string.IsNullOrEmpty(s) ? "\x00" : s;
						TextQualifierChar = Convert.ToChar(s);
					}

					// The delimiter must be a single character, because GetTableReader converts it
					// with Convert.ToChar.
					DelimiterChar = XMLFunctions.GetXmlValue(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/VariableLength/ColumnDelimiter", ";");
					TextDelimitedBy = "CHAR";
				}
				else {
					TextDelimitedBy = "NONE";
				}

				/* lese Spaltendefinitionen */
				ColumnInfos = new List<GDPdUColumnInfo>();
				// Primary key and ordinary columns come back in document order, so the column list
				// follows the order in the index. Only VariableLength children are read.
				if (XMLFunctions.XmlNodeExist(xpathHelper, $"//DataSet//Table[URL = '{psTableName}']/VariableLength/VariablePrimaryKey | //DataSet//Table[URL = '{psTableName}']/VariableLength/VariableColumn")) {
					System.Xml.XPath.XPathNodeIterator xpathIterator = xpathHelper.Select($"//DataSet//Table[URL = '{psTableName}']/VariableLength/VariablePrimaryKey | //DataSet//Table[URL = '{psTableName}']/VariableLength/VariableColumn");
					AddColumnInfos(xpathIterator, ref ColumnInfos, ThousandSymbol, DecimalSymbol);
				}
			}

			/// <summary>
			/// Column types: Numeric becomes long, or decimal when Accuracy is above zero (for
			/// example Accuracy 2 gives decimal). Date becomes DateTime with an optional
			/// Date/Format. Anything else stays string. A non-integer Accuracy makes int.Parse
			/// throw.
			/// </summary>
			private void AddColumnInfos(System.Xml.XPath.XPathNodeIterator iterator, ref List<GDPdUColumnInfo> infos, string t, string d) {
				while (iterator.MoveNext()) {
					var elem = iterator.Current;
					if (elem != null) {
						string name = XMLFunctions.GetXmlValue(elem, "Name", null);

						Type type = typeof(string);
						string format = null;

						if (XMLFunctions.XmlNodeExist(elem, "Numeric")) {
							type = typeof(long);
							// With the defaults this gives ".,", the thousands and decimal symbols
							// joined together.
							format = t + d;
							if (XMLFunctions.XmlNodeExist(elem, "Numeric/Accuracy")) {
								string acc = XMLFunctions.GetXmlValue(elem, "Numeric/Accuracy", "0");
								acc ??= "0";
								if (int.Parse(acc) > 0) {
									type = typeof(decimal);
								}
							}
						} else if (XMLFunctions.XmlNodeExist(elem, "Date")) {
							type = typeof(DateTime);
							if (XMLFunctions.XmlNodeExist(elem, "Date/Format")) {
								format = XMLFunctions.GetXmlValue(elem, "Date/Format", null);
							}
						}

						infos.Add(new GDPdUColumnInfo(name, type, format));
					}
				}
			}
		}

		/// <summary>
		/// Root directory of the export, used both to find the index and to resolve table file
		/// paths.
		/// </summary>
		private string _GDPdUDir;
		/// <summary>
		/// Filled once by LoadIndex in the constructor, with one entry per Table/URL node.
		/// </summary>
		private List<GDPdUTableInfo> _TableInfos;

		public GDPdUReader(string dir) {
			_GDPdUDir = dir;
			LoadIndex();
		}

		/// <summary>
		/// Returns display names in index order, skipping blank ones; duplicate names are kept as
		/// they are.
		/// </summary>
		public List<string> GetTables() {
			List<string> tables = new List<string>();
			if (_TableInfos == null || _TableInfos.Count == 0) {
				return tables;
			}

			foreach (GDPdUTableInfo info in _TableInfos) {
				try {
					if (!string.IsNullOrWhiteSpace(info.TableName)) {
						tables.Add(info.TableName);
					}
				}
				catch {
					continue;
				}
			}
			return tables;
		}

		/// <summary>
		/// The first table whose display name matches exactly is returned. An empty index and an
		/// unknown name both raise an OAException with code 100.
		/// </summary>
		private GDPdUTableInfo GetTableInfo(string tableName) {
			if (_TableInfos == null || _TableInfos.Count == 0) {
				throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_GDPDUReaderNoTableInfosAvailable, 100, null);
			}

			foreach (GDPdUTableInfo info in _TableInfos) {
				if (info.TableName == tableName) {
					return info;
				}
			}
			throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_GDPDUReaderTableNotExists, tableName), 100, null);
		}

		public DataTable GetTableSchema(string tableName) {
			var info = GetTableInfo(tableName);
			var data = new DataTable(tableName);

			// Repeated column names get numeric suffixes: two columns named "Betrag" become
			// "Betrag" and "Betrag_2". Each column's Caption carries its format string.
			var usedNames = new HashSet<string>();

			foreach (var column in info.ColumnInfos) {
				var name = column.ColumnName;

				int i = 2;
				while (usedNames.Contains(name)) {
					name = $"{column.ColumnName}_{i++}";
				}

				usedNames.Add(name);

				var col = new System.Data.DataColumn(name, column.ColumnType) {
					Caption = column.Format
				};
				data.Columns.Add(col);
			}

			return data;
		}

		public PreviewTable GetPreviewTable(string tableName) {
			var info = GetTableInfo(tableName);
			var table = new PreviewTable(null);
			//prevent duplicate column names
			HashSet<string> usedNames = new HashSet<string>(info.ColumnInfos.Count);

			foreach (var column in info.ColumnInfos) {
				// FindName records every name it returns in usedNames, so later columns see the
				// names already taken.
				table.Columns.Add(new PreviewColumn(FindName(column.ColumnName, in usedNames), column.ColumnType) { DataFormat = column.Format });
			}

			return table;
		}

		/// <summary>
		/// Appends "_2", "_3" and so on to the current candidate until it is unused, then records
		/// it; "Konto" already present gives "Konto_2".
		/// </summary>
		private string FindName(string old, in HashSet<string> strings) {
			int i = 2;
			var ret = old;
			while (strings.Contains(ret)) {
				ret = $"{ret}_{i++}";
			}

			strings.Add(ret);
			return ret;
		}

		public CSVReader GetTableReader(string tableName) {
			var info = GetTableInfo(tableName);
			// The file path goes through GetTableFilePath, so a URL that points outside the export
			// directory fails before any file is opened.
			var reader = new CSVReader(GetTableFilePath(tableName, info.TableFileName), Convert.ToChar(info.DelimiterChar), Encoding.GetEncoding(info.TextEncoding), false, null, info.TextQualifierChar, true);
			// The reader expects as many columns as the index defines, and header lines are
			// skipped before the caller reads.
			reader.SetColumnCount(info.ColumnInfos.Count);
			reader.SkipRows(info.SkipRows);
			return reader;
		}

		private string GetTableFilePath(string tableName, string tableFileName) {
			// The base directory is normalized to end with exactly one separator, so a sibling
			// such as "/data/exp2/t.txt" does not pass the prefix check for "/data/exp/".
			string baseDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_GDPdUDir)) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, tableFileName));
			// A URL such as "../other.txt" resolves outside the base directory and is reported as
			// a missing table.
			if (!fullPath.StartsWith(baseDir, StringComparison.Ordinal)) {
				throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_GDPDUReaderTableNotExists, tableName), 100, null);
			}
			return fullPath;
		}

		private void LoadIndex() {
			/* suche nach der Indexdatei - bei .xml ist Groß-/Kleinschreibung egal */
			HashSet<string> indices = new HashSet<string>();
			DirectoryInfo direInfo = new DirectoryInfo(_GDPdUDir);
			var enumOptions = new EnumerationOptions();
			enumOptions.MatchCasing = MatchCasing.CaseInsensitive;
			enumOptions.MatchType = MatchType.Simple;
			enumOptions.RecurseSubdirectories = false;
			enumOptions.ReturnSpecialDirectories = false;
			enumOptions.BufferSize = 4096;
			foreach (FileInfo fileInfo in direInfo.EnumerateFiles("*", enumOptions)) {
				try {
					// Names are trimmed and lowercased, so "INDEX.XML" and "Index.xml" both match;
					// a file that throws while being read is skipped.
					string file = $"{fileInfo.Name}".Trim().ToLower();
					if (file.EndsWith(".xml")) {
						/* .xml gefunden - ist das "index.xml"? */
						if (string.Equals(file, "index.xml")) {
							indices.Add(fileInfo.FullName);
						}
					}
				}
				catch {
					continue;
				}
			}

			// Exactly one index is accepted. Zero matches fail, and so do two (for example
			// index.xml and INDEX.xml on a case-sensitive file system).
			if (indices.Count != 1) {
				throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_GDPDUReaderNoIndexFileFound, _GDPdUDir), 100, null);
			}

			var gdpduidx = indices.First();
			_TableInfos = new List<GDPdUTableInfo>();
			/* lade die Indexdatei - um die Tabellenstruktur im Klartext zu erhalten */
			using (FileStream fs = new FileStream(gdpduidx, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                System.Xml.XPath.XPathDocument doc = new System.Xml.XPath.XPathDocument(fs);
				var nav = doc.CreateNavigator();
				var iter = nav.Select("//DataSet//Table/URL");
				while (iter.MoveNext()) {
					var it = iter.Current;
					if (it != null) {
						// The URL's inner XML becomes the key that the struct embeds in
						// single-quoted XPath literals, and it also becomes the table's file name.
						_TableInfos.Add(new GDPdUTableInfo(gdpduidx, it.InnerXml));
					}
				}
			}
		}
	}
}
