/*
 * Manages a database stored as a folder: an XML ".database" file holds the settings and the list
 * of table folders, and each table keeps its data in a subfolder named by its ID. The constructor
 * creates the root, tmp and backup folders, and Load rebuilds a handler from the XML before
 * registering each table. Save, Load and Close share one file handle that holds the ".database"
 * file with no sharing between saves. Long-running operations poll CancelCallback, which reports
 * progress every Modulo items and honours a cancel flag set through CancelOperation. Tables can be
 * backed up to zip archives in the backup folder and restored from them under a new ID.
 */
using Database.Columns;
using Database.Sets;
using Database.TableUtility;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Database;

public sealed class DatabaseHandler
{
	public int GenericEventCounter { get; set; } = -1;

	public string Name;

	/// <summary>
	/// Reporting interval for CancelCallback. It is restored to the default after a cancellation is
	/// honoured.
	/// </summary>
	public int Modulo = _moduloDefault;

	public int BulkRebaseThreshold = 50000000;

	public bool UseStringCaching = true;

	public readonly FullIndexSet FULL_INDEX;

	/// <summary>
	/// Registered tables keyed by their current Name. Renaming re-keys the entry, while the table's
	/// folder stays named by its ID.
	/// </summary>
	private Dictionary<string, TableHandler> Tables;

	public readonly string RootDir;

	public readonly string TmpDir;

	public readonly string BackupDir;

	private const int _moduloDefault = 10000;

	private int _mergeSortMaxMemoryInGB = -1;

	private int _stringSortSliceLength = -1;

	private bool _stringCompareOptionIgnoreCase;

	private bool _stringCompareOptionIgnoreSymbols;

	private bool _stringCompareOptionIgnoreNonSpace;

	private bool _stringCompareOptionStringSort;

	private string _stringCompareCultureName = "";

	/// <summary>
	/// Accepts two lowercase letters with an optional dash and two uppercase letters, such as
	/// "de-DE".
	/// </summary>
	private Regex _regCultureName = new Regex("^([a-z]{2})(-[A-Z]{2})?$");

	public CultureInfo Culture = CultureInfo.CurrentCulture;

	private CompareOptions _textCompareOptions;

	public CompareInfo CompareInfo;

	public PrimeHelper PrimeHelper = new PrimeHelper(10);

	/// <summary>
	/// Open read handle on the ".database" file with FileShare.None, held between saves so no other
	/// handle can open it.
	/// </summary>
	private FileStream FileLock;

	private Action<int, int, int, double> _Callback;

	/// <summary>
	/// Weak references to recently used index sets, capped at ten by QueueIndexSet. An index set
	/// can still be garbage-collected while it sits in the queue.
	/// </summary>
	private Queue<WeakReference<IndexSet>> _IndexQueue;

	private bool _CancelOperation;

	public CompareOptions TextCompareOptions
	{
		get
		{
			// The first nonzero result is cached and returned on later calls. With every flag
			// false the result is None, which is 0, so it is rebuilt on each call.
			if (_textCompareOptions != 0)
			{
				return _textCompareOptions;
			}
			_textCompareOptions = CompareOptions.None;
			if (_stringCompareOptionStringSort)
			{
				_textCompareOptions |= CompareOptions.StringSort;
			}
			if (_stringCompareOptionIgnoreCase)
			{
				_textCompareOptions |= CompareOptions.IgnoreCase;
			}
			if (_stringCompareOptionIgnoreSymbols)
			{
				_textCompareOptions |= CompareOptions.IgnoreSymbols;
			}
			if (_stringCompareOptionIgnoreNonSpace)
			{
				_textCompareOptions |= CompareOptions.IgnoreNonSpace;
			}
			return _textCompareOptions;
		}
	}

	public void CancelOperation()
	{
		_CancelOperation = true;
	}

	public void ResumeOperations()
	{
		_CancelOperation = false;
	}

	public void RegisterCancelCallback(Action<int, int, int, double> callback)
	{
		// Registering a callback also clears any pending cancel request.
		_CancelOperation = false;
		_Callback = callback;
	}

	public void ResetModulo()
	{
		Modulo = _moduloDefault;
	}

	public int MergeSortMaxMemoryInGB
	{
		get
		{
			return _mergeSortMaxMemoryInGB;
		}
		set
		{
			_mergeSortMaxMemoryInGB = value;
			// Values of zero or less become 4 and values above 32 become 32, so the setter always
			// stores 1 to 32.
			if (_mergeSortMaxMemoryInGB <= 0)
			{
				_mergeSortMaxMemoryInGB = 4;
			}
			else if (_mergeSortMaxMemoryInGB > 32)
			{
				_mergeSortMaxMemoryInGB = 32;
			}
		}
	}

	public long MergeSortMaxMemoryInBytes
	{
		get
		{
			if (_mergeSortMaxMemoryInGB > 0)
			{
				// The long literals keep the product from overflowing int. For example, 8 gives 8
				// * 2^30 = 8589934592 bytes.
				return _mergeSortMaxMemoryInGB * 1024L * 1024L * 1024L;
			}
			// The field starts at -1, so a handler whose setter was never used gets 4 GiB.
			return 4294967296L;
		}
	}

	public int StringSortSliceLength
	{
		get
		{
			return _stringSortSliceLength;
		}
		set
		{
			_stringSortSliceLength = value;
		}
	}

	public string StringCompareCultureName
	{
		get
		{
			return _stringCompareCultureName;
		}
		set
		{
			_stringCompareCultureName = value;
			if (!string.IsNullOrEmpty(_stringCompareCultureName))
			{
				_stringCompareCultureName = _stringCompareCultureName.Trim();
				// A name that does not match the pattern is checked case-insensitively for "CURR"
				// or "INV", and any other value falls back to the current culture. A matching name
				// that is not a known culture throws from GetCultureInfo, and the catch falls back
				// to the current culture.
				if (_regCultureName.IsMatch(_stringCompareCultureName))
				{
					try
					{
						Culture = CultureInfo.GetCultureInfo(_stringCompareCultureName);
					}
					catch (Exception)
					{
						Culture = CultureInfo.CurrentCulture;
					}
				}
				else
				{
					switch (_stringCompareCultureName.Trim().ToUpper())
					{
					case "CURR":
						Culture = CultureInfo.CurrentCulture;
						break;
					case "INV":
						Culture = CultureInfo.InvariantCulture;
						break;
					default:
						Culture = CultureInfo.CurrentCulture;
						break;
					}
				}
			}
			else
			{
				Culture = CultureInfo.CurrentCulture;
			}
			// CompareInfo is always rebuilt from the resulting culture, so it stays in step with
			// Culture.
			CompareInfo = CompareInfo.GetCompareInfo(Culture.LCID);
		}
	}

	public bool StringCompareOptionIgnoreCase
	{
		get
		{
			return _stringCompareOptionIgnoreCase;
		}
		set
		{
			_stringCompareOptionIgnoreCase = value;
		}
	}

	public bool StringCompareOptionIgnoreSymbols
	{
		get
		{
			return _stringCompareOptionIgnoreSymbols;
		}
		set
		{
			_stringCompareOptionIgnoreSymbols = value;
		}
	}

	public bool StringCompareOptionIgnoreNonSpace
	{
		get
		{
			return _stringCompareOptionIgnoreNonSpace;
		}
		set
		{
			_stringCompareOptionIgnoreNonSpace = value;
		}
	}

	public bool StringCompareOptionStringSort
	{
		get
		{
			return _stringCompareOptionStringSort;
		}
		set
		{
			_stringCompareOptionStringSort = value;
		}
	}

	public DatabaseHandler(string name, string rootDir)
	{
		CompareInfo = CompareInfo.GetCompareInfo(Culture.LCID);
		Name = name;
		Tables = new Dictionary<string, TableHandler>();
		RootDir = rootDir;
		TmpDir = Path.Combine(rootDir, "tmp");
		BackupDir = Path.Combine(rootDir, "backup");
		FULL_INDEX = new FullIndexSet(this);
		_IndexQueue = new Queue<WeakReference<IndexSet>>(10);
		if (!Directory.Exists(RootDir))
		{
			Directory.CreateDirectory(RootDir);
			// A new root gets its ".database" file at once. Tables is still empty here, so only
			// settings are written, and Save then opens the file lock.
			Save(onlyDBFile: true);
		}
		if (!Directory.Exists(TmpDir))
		{
			Directory.CreateDirectory(TmpDir);
		}
		if (!Directory.Exists(BackupDir))
		{
			Directory.CreateDirectory(BackupDir);
		}
	}

	public void Delete()
	{
		if (Directory.Exists(RootDir))
		{
			// Close runs first so the held ".database" handle and the tables are closed before the
			// folder is removed recursively.
			Close();
			Directory.Delete(RootDir, recursive: true);
		}
	}

	public void Save(bool onlyDBFile = false)
	{
		XDocument xDocument = new XDocument();
		xDocument.Add(new XElement("Database"));
		xDocument.Root.Add(new XElement("Name", Name));
		xDocument.Root.Add(new XElement("Modulo", Modulo));
		xDocument.Root.Add(new XElement("BulkRebaseThreshold", BulkRebaseThreshold));
		xDocument.Root.Add(new XElement("UseStringCaching", UseStringCaching));
		xDocument.Root.Add(new XElement("StringSortSliceLength", _stringSortSliceLength));
		xDocument.Root.Add(new XElement("MergeSortMaxMemoryInGB", _mergeSortMaxMemoryInGB));
		xDocument.Root.Add(new XElement("StringCompareOptionIgnoreCase", _stringCompareOptionIgnoreCase));
		xDocument.Root.Add(new XElement("StringCompareOptionIgnoreSymbols", _stringCompareOptionIgnoreSymbols));
		xDocument.Root.Add(new XElement("StringCompareOptionIgnoreNonSpace", _stringCompareOptionIgnoreNonSpace));
		xDocument.Root.Add(new XElement("StringCompareOptionStringSort", _stringCompareOptionStringSort));
		xDocument.Root.Add(new XElement("StringCompareCultureName", _stringCompareCultureName));
		XElement xElement = new XElement("Tables");
		xDocument.Root.Add(xElement);
		foreach (TableHandler value in Tables.Values)
		{
			xElement.Add(new XElement("Table", value.ID));
			if (!onlyDBFile)
			{
				value.Save();
			}
		}
		// The handle has to be released so XDocument.Save can overwrite the file. It is reopened
		// afterwards, and nothing is written if the root folder no longer exists.
		UnlockDatabaseFile();
		if (Directory.Exists(RootDir))
		{
			xDocument.Save($"{RootDir}/{Name}.database");
		}
		LockDatabaseFile();
	}

	public static DatabaseHandler Load(string rootDir)
	{
		string text = "";
		// Only the first ".database" file found is used, and its file name without extension
		// becomes the database name.
		string[] files = Directory.GetFiles(rootDir, "*.database");
		foreach (string text2 in files)
		{
			text = text2;
			break;
		}
		if (text == "")
		{
			throw new ArgumentException("No .database file was found at the given path");
		}
		// The root already exists here, so the constructor does not save and leaves the file on
		// disk untouched.
		DatabaseHandler databaseHandler = new DatabaseHandler(Path.GetFileNameWithoutExtension(text), rootDir);
		XDocument xDocument = XDocument.Load(text);
		databaseHandler.Modulo = int.Parse(xDocument.Root.Element("Modulo").Value);
		databaseHandler.BulkRebaseThreshold = int.Parse(xDocument.Root.Element("BulkRebaseThreshold").Value);
		databaseHandler.UseStringCaching = bool.Parse(xDocument.Root.Element("UseStringCaching").Value);
		// These fields are assigned directly, so the setters' clamping is not applied here. The
		// culture name goes through its setter, which sets Culture and CompareInfo.
		databaseHandler._mergeSortMaxMemoryInGB = int.Parse(xDocument.Root.Element("MergeSortMaxMemoryInGB").Value);
		databaseHandler._stringSortSliceLength = int.Parse(xDocument.Root.Element("StringSortSliceLength").Value);
		databaseHandler._stringCompareOptionIgnoreCase = bool.Parse(xDocument.Root.Element("StringCompareOptionIgnoreCase").Value);
		databaseHandler._stringCompareOptionIgnoreSymbols = bool.Parse(xDocument.Root.Element("StringCompareOptionIgnoreSymbols").Value);
		databaseHandler._stringCompareOptionIgnoreNonSpace = bool.Parse(xDocument.Root.Element("StringCompareOptionIgnoreNonSpace").Value);
		databaseHandler._stringCompareOptionStringSort = bool.Parse(xDocument.Root.Element("StringCompareOptionStringSort").Value);
		databaseHandler.StringCompareCultureName = xDocument.Root.Element("StringCompareCultureName").Value;
		// Each Table element holds a table ID, which is also that table's folder name under the
		// root.
		foreach (XElement item in xDocument.Root.Element("Tables").Descendants())
		{
			string text3 = $"{databaseHandler.RootDir}/{item.Value}";
			databaseHandler.AddTable(TableHandler.Load(text3, databaseHandler));
		}
		databaseHandler.LockDatabaseFile();
		return databaseHandler;
	}

	private void LockDatabaseFile()
	{
		// Any earlier handle is closed first so two handles are never held. FileMode.Open throws
		// if the file is missing.
		FileLock?.Close();
		if (Directory.Exists(RootDir))
		{
			FileLock = File.Open(RootDir + "/" + Name + ".database", FileMode.Open, FileAccess.Read, FileShare.None);
		}
	}

	public void UnlockDatabaseFile()
	{
		FileLock?.Close();
	}

	public TableHandler CreateTable(string tableName)
	{
		if (!TableExists(tableName))
		{
			TableHandler tableHandler = new TableHandler(tableName, this);
			Tables[tableName] = tableHandler;
			Directory.CreateDirectory(Path.Combine(RootDir, tableHandler.ID.ToString()));
			return tableHandler;
		}
		throw new ArgumentException($"Table {tableName} already exists");
	}

	public void AddTable(TableHandler table)
	{
		if (!TableExists(table.Name))
		{
			Tables[table.Name] = table;
			return;
		}
		throw new ArgumentException($"Table {table.Name} already exists");
	}

	internal void QueueIndexSet(IndexSet indexSet)
	{
		if (!(indexSet is PositionSet))
		{
			// When ten references are queued, the oldest is dropped to make room. It is written
			// with true only if it is still alive and loaded, so the eleventh set pushes out the
			// first. Position sets are never queued.
			if (_IndexQueue.Count >= 10 && _IndexQueue.Dequeue().TryGetTarget(out var target) && target.IsLoaded)
			{
				target.Write(true);
			}
			_IndexQueue.Enqueue(new WeakReference<IndexSet>(indexSet));
		}
	}

	public TableHandler FromConnector(string tableName, ColumnConnector columns)
	{
		if (!TableExists(tableName))
		{
			TableHandler tableHandler = new TableHandler(tableName, this);
			tableHandler.AddColumns(columns.Columns);
			Tables[tableName] = tableHandler;
			return tableHandler;
		}
		throw new ArgumentException($"Table {tableName} already exists");
	}

	public string BackupTable(string tableName)
	{
		if (!Tables.ContainsKey(tableName))
		{
			throw new ArgumentException($"Table {tableName} does not exist");
		}
		TableHandler tableHandler = Tables[tableName];
		// Rebase and Save run first so the archive is built from the table's current on-disk
		// state.
		tableHandler.Rebase();
		tableHandler.Save();
		using ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(Path.Combine(BackupDir, tableName + ".oabk")))
		{
			IsStreamOwner = true,
			UseZip64 = UseZip64.On
		};
		zipOutputStream.SetLevel(5);
		// RestoreTable splits this comment on '|' to recover the name and the ID.
		zipOutputStream.SetComment($"{tableHandler.Name}|{tableHandler.ID}");
		// This strips the data folder and its separator from each file path. For example, a
		// 9-character DataPath not ending in a backslash gives an offset of 10, so
		// "<DataPath>\col.dat" becomes "col.dat", stored as "<ID>/col.dat".
		int folderOffset = tableHandler.DataPath.Length + ((!tableHandler.DataPath.EndsWith("\\")) ? 1 : 0);
		CompressFolder(tableHandler.DataPath, zipOutputStream, folderOffset, tableHandler.ID.ToString());
		zipOutputStream.Finish();
		zipOutputStream.Close();
		return tableName + ".oabk";
	}

	/// <summary>
	/// Recurses into subfolders with the same offset and prefix, so nested files keep their path
	/// relative to the table folder.
	/// </summary>
	private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, string entryPrefix = null)
	{
		string[] files = Directory.GetFiles(path);
		foreach (string text in files)
		{
			FileInfo fileInfo = new FileInfo(text);
			string text2 = text.Substring(folderOffset);
			if (!string.IsNullOrEmpty(entryPrefix))
			{
				text2 = $"{entryPrefix}/{text2}";
			}
			text2 = ZipEntry.CleanName(text2);
			ZipEntry zipEntry = new ZipEntry(text2)
			{
				DateTime = fileInfo.LastWriteTime
			};
			zipStream.PutNextEntry(zipEntry);
			byte[] buffer = new byte[4096];
			using (FileStream source = File.OpenRead(text))
			{
				StreamUtils.Copy(source, zipStream, buffer);
			}
			zipStream.CloseEntry();
		}
		string[] directories = Directory.GetDirectories(path);
		foreach (string path2 in directories)
		{
			CompressFolder(path2, zipStream, folderOffset, entryPrefix);
		}
	}

	public TableHandler RestoreTable(string fileName)
	{
		string text = Path.Combine(BackupDir, fileName);
		string[] array = Array.Empty<string>();
		if (!File.Exists(text))
		{
			throw new FileNotFoundException("Backup file was not found", text);
		}
		using (ZipFile zipFile = new ZipFile(File.OpenRead(text))
		{
			IsStreamOwner = true,
			UseZip64 = UseZip64.On
		})
		{
			foreach (ZipEntry item in zipFile)
			{
				if (item.IsFile)
				{
					string name = item.Name;
					string text2 = Path.Combine(BackupDir, name);
					// Each entry is extracted under the backup folder, and an entry whose resolved
					// path lands outside it stops the restore.
					if (!IsInsideFolder(BackupDir, text2))
					{
						throw new FileLoadException("Backup file contains an invalid entry", text);
					}
					string directoryName = Path.GetDirectoryName(text2);
					if (directoryName.Length > 0)
					{
						Directory.CreateDirectory(directoryName);
					}
					byte[] buffer = new byte[4096];
					using Stream source = zipFile.GetInputStream(item);
					using Stream destination = File.Create(text2);
					StreamUtils.Copy(source, destination, buffer);
				}
			}
			array = zipFile.ZipFileComment.Split('|');
			zipFile.Close();
		}
		if (array.Length < 2)
		{
			throw new FileLoadException("Backup file does not contain the correct metadata", text);
		}
		string text3 = array[0];
		string text4 = array[1];
		// The restored table always gets a fresh ID, so it can never collide with the folder of
		// the table that was backed up.
		Guid id = Guid.NewGuid();
		// Entries were written as "<ID>/...", so the extracted table folder is the backup folder
		// plus the ID from the comment.
		string text5 = Path.Combine(BackupDir, text4);
		if (!IsInsideFolder(BackupDir, text5))
		{
			throw new FileLoadException("Backup file does not contain the correct metadata", text);
		}
		string text6 = Path.Combine(RootDir, id.ToString());
		try
		{
			Directory.Move(text5, text6);
		}
		catch
		{
			// If the move fails and a file rather than a folder sits at that path, the file is
			// deleted before the exception is rethrown.
			if (File.Exists(text5))
			{
				File.Delete(text5);
			}
			throw;
		}
		TableHandler tableHandler = TableHandler.Load(text6, this, restoredFromBackup: true, text3, id);
		tableHandler.Save();
		return tableHandler;
	}

	public void DropTable(string tableName)
	{
		if (!Tables.ContainsKey(tableName))
		{
			throw new ArgumentException($"Table {tableName} does not exist");
		}
		TableHandler tableHandler = Tables[tableName];
		// Waits up to 300000 ms, which is five minutes, to take the table's read lock, and the
		// lock is released in the outer finally.
		if (!tableHandler.ReadLock.Wait(300000))
		{
			throw new InvalidOperationException($"Table '{tableName}' has active read operations and cannot be dropped.");
		}
		try
		{
			// After the lock is taken, any column still reading is polled up to ten times. The
			// loop sleeps 50 ms between tries, at most 450 ms in total, and throws on the tenth
			// check.
			for (int i = 0; i < 10; i++)
			{
				if (!tableHandler.GetAllColumns().Any((BaseColumnHandler c) => c.IsReading))
				{
					break;
				}
				if (i == 9)
				{
					throw new InvalidOperationException($"Table '{tableName}' has active read operations and cannot be dropped.");
				}
				Thread.Sleep(50);
			}
			foreach (BaseColumnHandler allColumn in tableHandler.GetAllColumns())
			{
				allColumn.FinishReading();
				// The path FinishWriting returns is deleted so no pending write file is left
				// behind.
				string path = allColumn.FinishWriting(false);
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					File.Delete(path);
				}
			}
			try
			{
				if (Directory.Exists(tableHandler.DataPath))
				{
					Directory.Delete(tableHandler.DataPath, recursive: true);
				}
			}
			finally
			{
				// The table is unregistered even when deleting its folder throws.
				Tables.Remove(tableName);
			}
		}
		finally
		{
			tableHandler.ReadLock.Release();
		}
	}

	public void DropTable(TableHandler table)
	{
		DropTable(table.Name);
	}

	private static bool IsInsideFolder(string baseDir, string path)
	{
		string fullBase = Path.GetFullPath(baseDir);
		// The trailing separator keeps a sibling folder whose name merely begins with the base
		// name from passing the prefix test.
		if (!Path.EndsInDirectorySeparator(fullBase))
		{
			fullBase += Path.DirectorySeparatorChar;
		}
		return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
	}

	public void DropAll()
	{
		foreach (TableHandler value in Tables.Values)
		{
			value.DropTable();
		}
		// Only top-level files in tmp are deleted afterwards, and the ".database" file is
		// rewritten with an empty table list.
		Tables = new Dictionary<string, TableHandler>();
		if (Directory.Exists(TmpDir))
		{
			string[] files = Directory.GetFiles(TmpDir);
			foreach (string path in files)
			{
				File.Delete(path);
			}
		}
		Save(onlyDBFile: true);
	}

	public bool TableExists(string tableName)
	{
		return Tables.ContainsKey(tableName);
	}

	public bool TableExists(TableHandler table)
	{
		return Tables.ContainsKey(table.Name);
	}

	public TableHandler GetTable(string tableName)
	{
		if (TableExists(tableName))
		{
			return Tables[tableName];
		}
		throw new ArgumentException($"Table {tableName} does not exist");
	}

	public IEnumerable<TableHandler> GetAllTables()
	{
		return Tables.Values;
	}

	public void RenameTable(string oldName, string newName)
	{
		TableHandler table = GetTable(oldName);
		// A name another table already has is refused before anything changes. Only the registry
		// key and the Name property change, and the folder stays named by ID.
		if (newName != table.Name && TableExists(newName))
		{
			throw new ArgumentException($"Table {newName} already exists");
		}
		Tables.Remove(table.Name);
		table.Name = newName;
		Tables.Add(table.Name, table);
	}

	public long GetPhysicalSizeInByte()
	{
		return GetPhysicalSizeInByte(RootDir);
	}

	/// <summary>
	/// An exception returns 0 for the folder where it happened. In a recursive call this drops only
	/// that subtree and keeps the sizes already summed by the caller.
	/// </summary>
	private long GetPhysicalSizeInByte(string directory)
	{
		try
		{
			long num = 0L;
			DirectoryInfo directoryInfo = new DirectoryInfo(directory);
			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				num += fileInfo.Length;
			}
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			foreach (DirectoryInfo directoryInfo2 in directories)
			{
				num += GetPhysicalSizeInByte(directoryInfo2.FullName);
			}
			return num;
		}
		catch
		{
			return 0L;
		}
	}

	public bool CancelCallback(int countHandled, int countWritten, int countDatasets, DateTime startTime)
	{
		// Progress is reported only when the count is a multiple of Modulo. With Modulo 10000,
		// counts 0, 10000 and 20000 report, and a Modulo of 0 throws DivideByZeroException.
		if (countHandled % Modulo == 0)
		{
			if (_Callback != null)
			{
				_Callback(countHandled, countWritten, countDatasets, DateTime.Now.Subtract(startTime).TotalSeconds);
			}
			// Returning true tells the caller to stop. The flag stays set until ResumeOperations
			// or RegisterCancelCallback clears it.
			if (_CancelOperation)
			{
				ResetModulo();
				return true;
			}
		}
		return false;
	}

	public void Close()
	{
		// Releases the database file handle, then closes each registered table.
		UnlockDatabaseFile();
		foreach (TableHandler value in Tables.Values)
		{
			value.Close();
		}
	}
}
