/*
 * Packs a copied tree node for pasting, together with a session ID and the column names, data
 * types and display names of the tables referenced by the source app. At paste time
 * DoesColumnMatchExist compares that snapshot with a target table. A column matches when it has
 * the same name and type, or when its display name names a target column of the same type. Such
 * renames are kept in ColumnRenameDict.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using NordaRa.GeneralTypes;
using System;
using System.Collections.Generic;

namespace ApplicationLogic.Tree
{
    #region HandlerCopyContainer
    [Serializable]
    public class HandlerCopyContainer
    {
        public BaseNodeHandler NodeHandler { get; set; }
        public BaseNodeHandler OrgParentNodeHandler { get; set; }
        public List<HandlerCopyContainerTabRefColumnInfo> ColumnInfoList { get; set; }
        public SerializableDictionary<string, string> ColumnRenameDict { get; set; }
        /// <summary>
        /// It stays Guid.Empty until the copy constructor sets one.
        /// </summary>
        public Guid SessionID { get; set; }

        public HandlerCopyContainer()
        {
            ColumnInfoList = new List<HandlerCopyContainerTabRefColumnInfo>();
            SessionID = Guid.Empty;
            ColumnRenameDict = new SerializableDictionary<string, string>();
        }

        /// <summary>
        /// The column snapshot is taken from nodeOrg, not from node, so it reflects the tables of
        /// the source app.
        /// </summary>
        public HandlerCopyContainer(BaseNodeHandler node, BaseNodeHandler nodeOrg, Guid sessionID)
            : this()
        {
            this.NodeHandler = node;
            //save the parent of nodeOrg in order to use it later for deep searching during paste
            if ((nodeOrg != null) && (nodeOrg.ParentHandler != null))
                this.OrgParentNodeHandler = nodeOrg.ParentHandler.Clone(false, false, false);
            this.SessionID = sessionID;
            FillColumnInfoDict(nodeOrg);
        }

        /// <summary>
        /// Only an AppNodeHandler with an App contributes, and it adds one info entry per
        /// table-reference property whose table exists in the database. Columns without a layout
        /// display name appear only in ColTypeDict, and TryAdd keeps the first entry when a name
        /// repeats.
        /// </summary>
        private void FillColumnInfoDict(BaseNodeHandler node)
        {
            var appNode = node as AppNodeHandler;
            if (appNode != null && appNode.App != null) 
            {
                foreach (var dataObj in appNode.App.Properties)
                {
                    var tabRefDO = dataObj.Value as TableReferenceDataObject;
                    if (tabRefDO != null && appNode.Project.Database.TableExists(tabRefDO.TableName))
                    {
                        var table = appNode.Project.Database.GetTable(tabRefDO.TableName);
                        var info = new HandlerCopyContainerTabRefColumnInfo();
                        foreach (var column in table.GetAllColumns())
                        {
                            info.ColTypeDict.TryAdd(column.GetName(), column.GetDataType().ToString());
                            var colLayout = appNode.GetColumnLayout(column.GetName());
                            if (colLayout != null && colLayout.HasColumnDisplayNameSet())
                                info.DisplayNameDict.TryAdd(colLayout.ColumnName, colLayout.ColumnDisplayName);
                        }
                        ColumnInfoList.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// Tries each stored info in turn and returns true on the first whose matches cover every
        /// name in colNames, comparing types as the ToString text of the data types. Example: the
        /// target has A:int and X:string, the request is {A, B}, and the info holds A:int and
        /// B:string with display name B→X. A matches directly. B is missing from the target, but X
        /// has the same type, so B→X is recorded and the count reaches 2.
        /// </summary>
        public bool DoesColumnMatchExist(DatabaseWrapper.Table table, HashSet<string> colNames)
        {
            if (ColumnInfoList == null || ColumnInfoList.Count == 0 || colNames == null || colNames.Count == 0)
                return false;

            if (table == null || table.GetColumnCount() == 0)
                return false;

            // The rename map describes only the info that matched, so it is emptied here and after
            // every failing info. Once the loop runs, a false result leaves it empty.
            this.ColumnRenameDict.Clear();

            var tgtColInfo = new Dictionary<string, string>();
            foreach (var cn in table.GetColumnNames())
                tgtColInfo.TryAdd(cn, table.GetColumn(cn).GetDataType().ToString());

            foreach (var i in ColumnInfoList)
            {
                int matchCount = 0;
                foreach (var cn in colNames)
                {
                    if (tgtColInfo.ContainsKey(cn) && i.ColTypeDict.ContainsKey(cn) && string.Equals(tgtColInfo[cn], i.ColTypeDict[cn]))
                        matchCount++;
                    else if (!tgtColInfo.ContainsKey(cn) && i.DisplayNameDict.Count > 0)
                    {
                        foreach (var dKey in i.DisplayNameDict.Keys)
                            if (dKey.Equals(cn) && i.ColTypeDict.ContainsKey(dKey) && tgtColInfo.ContainsKey(i.DisplayNameDict[dKey]) && i.ColTypeDict[dKey].Equals(tgtColInfo[i.DisplayNameDict[dKey]]))
                            {
                                this.ColumnRenameDict.TryAdd(dKey, i.DisplayNameDict[dKey]);
                                matchCount++;
                                break;
                            }
                    }
                }
                if (matchCount == colNames.Count)
                    return true;

                this.ColumnRenameDict.Clear();
            }

            return false;
        }


        /// <summary>
        /// Returns on the first info whose display-name map gives colName a non-blank display name,
        /// and the ref outputs change only then.
        /// </summary>
        public bool DoesColumnMatchExist(string colName, ref string colTypeStr, ref string colNameMatch)
        {
            if (ColumnInfoList == null || ColumnInfoList.Count == 0)
                return false;

            foreach (var i in ColumnInfoList)
                if (i.DoesColumnMatchDisplayNameDict(colName, ref colTypeStr, ref colNameMatch))
                    return true;

            return false;
        }
    }

    #endregion


    #region HandlerCopyContainerTabRefColumnInfo
    [Serializable]
    public class HandlerCopyContainerTabRefColumnInfo
    {
        /// <summary>
        /// Both maps are keyed by source column name: this one holds display names, and ColTypeDict
        /// holds data type text.
        /// </summary>
        public SerializableDictionary<string, string> DisplayNameDict { get; set; }
        public SerializableDictionary<string, string> ColTypeDict { get; set; }
        public int DisplayNameCount { get { return DisplayNameDict.Count; } }

        public HandlerCopyContainerTabRefColumnInfo()
        {
            DisplayNameDict = new SerializableDictionary<string, string>();
            ColTypeDict = new SerializableDictionary<string, string>();
        }

        public bool DoesColumnMatchDisplayNameDict(string colName, ref string colTypeStr, ref string colNameMatch)
        {
            if (string.IsNullOrWhiteSpace(colName) || DisplayNameDict.Count == 0)
                return false;
            if (DisplayNameDict.ContainsKey(colName) && ColTypeDict.ContainsKey(colName))
            {
                var dn = DisplayNameDict[colName];
                if(!string.IsNullOrWhiteSpace(dn))
                {
                    colTypeStr = ColTypeDict[colName]; ;
                    colNameMatch = dn;
                    return true;
                }
            }

            return false;
        }
    }
    #endregion
}
