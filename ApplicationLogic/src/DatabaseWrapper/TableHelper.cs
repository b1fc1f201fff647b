/*
 * Checks whether a set of requested column names can be matched against a table `tableA`, either
 * exactly or through display-name renames. The four-argument `IsTableCompatible` requires every
 * name to exist in both tables with equal data types. The five-argument overload tries that first,
 * then the display-name maps in the container's `ColumnInfoList`, then the display names in the
 * parent app's table layout. Renames that make a match work are recorded in
 * `copyContainer.ColumnRenameDict`, keyed by the requested name with `tableA`'s real column name
 * as value. The methods that take the container clear that dictionary on entry and after a failed
 * attempt. A match needs the count of type-equal columns to reach `colNames.Count`.
 */
#region

using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Tree;
#endregion

namespace ApplicationLogic.DatabaseWrapper;

public static class TableHelper
{
	public static bool IsTableCompatibleUseParentLayout(Table tableA, Table tableB, HashSet<string> colNames, ref HandlerCopyContainer copyContainer, AppNodeHandler appParent)
	{
		// Clearing first keeps renames from an earlier call out of this call's result.
		if (copyContainer != null) copyContainer.ColumnRenameDict.Clear();
		
		if (appParent == null) return false;
	
		TableLayoutDataObject layout = null;
		// Only the first `TableReferenceResult` named like `tableA` is used; if it has no layout,
		// the search stops and the method returns false.
		foreach (var result in appParent.App.Results)
			if (result is TableReferenceResult tabref)
				if (string.Equals(tabref.TableName, tableA.GetName()))
				{
					if (tabref.Layout == null) break;
					layout = tabref.Layout;
					break;
				}

		if (layout != null && layout.HasColumnLayout)
		{
			
			// Maps stored column name to display name; `TryAdd` keeps the first display name when
			// a column name repeats.
			Dictionary<string,string> renameDict = new Dictionary<string, string>();
			foreach (var colLayout in layout.ColumnLayouts)
				if (colLayout.HasColumnDisplayNameSet())
					renameDict.TryAdd(colLayout.ColumnName, colLayout.ColumnDisplayName);	
				
			
			
			if (renameDict.Count > 0)
			{
				bool tableFound = false;
				int colCount = 0;
				
				// A requested name missing from `tableA` is treated as a display name and resolved
				// back to the stored column whose display name equals it. For example, requesting
				// {"Price","Qty"} where `tableA` has "Qty" and "p1" shown as "Price" gives two
				// matches if types agree, and records "Price"→"p1".
				foreach (var colName in colNames)
				{
					if (!tableA.ColumnExists(colName))
					{
						foreach (var key in renameDict.Keys)
							if (renameDict[key].Equals(colName))
							{
								BaseColumn cola = tableA.GetColumn(key);
								BaseColumn colb = tableB.GetColumn(colName);
								if (cola.GetDataType() == colb.GetDataType())
								{
									colCount++;
									copyContainer?.ColumnRenameDict.TryAdd(renameDict[key], key);
								}
							}
					}
					else
					{
						BaseColumn cola = tableA.GetColumn(colName);
						BaseColumn colb = tableB.GetColumn(colName);
						if (cola.GetDataType() == colb.GetDataType())
						{
							colCount++;
						}
					}
				}
				// Succeeds only when every requested name found a type-equal column, so the count
				// equals the set size.
				if(colCount == colNames.Count)
					tableFound = true;
				
				if (!tableFound)
					copyContainer?.ColumnRenameDict.Clear();
                if (tableFound) return true;                

			}
		}
		return false;
	}

	public static bool IsTableCompatibleUseParentLayoutVsContainer(Table tableA, HashSet<string> colNames, ref HandlerCopyContainer copyContainer, AppNodeHandler appParent)
	{
		if (copyContainer != null) copyContainer.ColumnRenameDict.Clear();
		
		if (appParent == null) return false;
	
		TableLayoutDataObject layout = null;
		foreach (var result in appParent.App.Results)
			if (result is TableReferenceResult tabref)
				if (string.Equals(tabref.TableName, tableA.GetName()))
				{
					if (tabref.Layout == null) break;
					layout = tabref.Layout;
					break;
				}

		if (layout != null && layout.HasColumnLayout)
		{
			Dictionary<string, string> renameDict = new Dictionary<string, string>();
			foreach (var colLayout in layout.ColumnLayouts)
				if (colLayout.HasColumnDisplayNameSet())
					renameDict.TryAdd(colLayout.ColumnName, colLayout.ColumnDisplayName);

			if (renameDict.Count > 0)
			{
				bool tableFound = false;
				int colCount = 0;
				
				// Each `ColumnInfoList` entry is tried in turn, and the first entry that matches
				// every requested name wins.
				foreach (var tabRefCol in copyContainer.ColumnInfoList)
				{
					colCount = 0;
					foreach (var colName in colNames)
					{
						if (!tableA.ColumnExists(colName))
						{
							foreach (var key in renameDict.Keys)
							{
								if (renameDict[key].Equals(colName))
								{
									if (tabRefCol.ColTypeDict.ContainsKey(colName))
									{
										// The entry stores types as strings, so `tableA`'s data
										// type is compared by its `ToString` text.
										if (tableA.GetColumn(key).GetDataType().ToString().Equals(tabRefCol.ColTypeDict[colName]))
										{
											colCount++;
											copyContainer.ColumnRenameDict.TryAdd(renameDict[key], key);
										}
									}
								}
							}
						}
						else
						{
							if (tabRefCol.ColTypeDict.ContainsKey(colName))
							{
								if (tableA.GetColumn(colName).GetDataType().ToString().Equals(tabRefCol.ColTypeDict[colName]))
								{
									colCount++;
								}
							}
						}
					}
					
					// colCount is reset per entry, so only this entry's matches count toward this
					// total.
					if (colCount == colNames.Count)
					{
						tableFound = true;
						break;
					}
					// Renames gathered from an entry that did not match are dropped before the
					// next entry is tried.
					copyContainer.ColumnRenameDict.Clear();
				}
				
				if (!tableFound)
					copyContainer.ColumnRenameDict.Clear();
				if (tableFound) return true;
			}
		}
		return false;
	}
	public static bool IsTableCompatible(Table tableA, Table tableB, HashSet<string> colNames, ref HandlerCopyContainer? copyContainer, AppNodeHandler appParent)
	{
		// A strict match needs no renames, so the dictionary is cleared in every case.
		bool result = TableHelper.IsTableCompatible(tableA, tableB, colNames);
		if (copyContainer != null) copyContainer.ColumnRenameDict.Clear();

		if (!result && copyContainer != null)
		{
			// Each entry's `DisplayNameDict` maps a requested name to a column name expected in
			// `tableA`.
			if (copyContainer.ColumnInfoList.Count > 0)
			{
				foreach (var colInfo in copyContainer.ColumnInfoList)
				{
					
                    bool containerFound = false;
					int colCount = 0;
					foreach(var colName in colNames)
					{
						if (!tableA.ColumnExists(colName))
						{
							if (colInfo.DisplayNameDict.Count > 0 && colInfo.DisplayNameDict.ContainsKey(colName))
							{
								if (tableA.ColumnExists(colInfo.DisplayNameDict[colName]))
								{
									BaseColumn cola = tableA.GetColumn(colInfo.DisplayNameDict[colName]);
									BaseColumn colb = tableB.GetColumn(colName);
									if (cola.GetDataType() == colb.GetDataType())
									{
										colCount++;
										copyContainer.ColumnRenameDict.TryAdd(colName, colInfo.DisplayNameDict[colName]);
									}
									
								}
							}
						}
						else
						{
							BaseColumn cola = tableA.GetColumn(colName);
							BaseColumn colb = tableB.GetColumn(colName);
							if (cola.GetDataType() == colb.GetDataType())
							{
								colCount++;
							}
						}
					}

					if (colCount == colNames.Count)
						containerFound = true;
					if (containerFound)
						return true;

					// Discards this entry's partial renames so they don't mix with the next
					// entry's.
					copyContainer.ColumnRenameDict.Clear();
				}
			}
		}

		
		// Reached only when no container entry matched; the parent layout is the last fallback.
		if (!result && appParent != null)
		{
			result = IsTableCompatibleUseParentLayout(tableA, tableB, colNames, ref copyContainer, appParent);
			if(!result)
				copyContainer?.ColumnRenameDict.Clear();
		}
		return result;
	}
	
	/// <summary>
	/// Returns false for a null or column-less table, for an empty or null name set, for any
	/// missing name or type mismatch, and for any exception while looking up a column.
	/// </summary>
	public static bool IsTableCompatible(Table tableA, Table tableB, HashSet<string> colNames)
	{
		if (tableA == null || tableA.GetColumnNames().Count == 0) return false;
		if (tableB == null || tableB.GetColumnNames().Count == 0) return false;
		if (colNames == null || colNames.Count == 0) return false;
		foreach (var name in colNames)
		{
			try
			{
				if (!tableA.ColumnExists(name)) return false;
				if (!tableB.ColumnExists(name)) return false;
				BaseColumn colA = tableA.GetColumn(name);
				BaseColumn colB = tableB.GetColumn(name);
				if (colA.GetDataType() != colB.GetDataType()) return false;
			}
			catch
			{
				return false;
			}
		}
		return true;
	}
}
