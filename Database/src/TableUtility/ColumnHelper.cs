/*
 * Static helpers for column handling. They normalise path separators, pick column names that do
 * not collide with existing ones, turn a DataTable schema into requested columns, and derive a
 * fixed Guid from a column and table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Database.TableUtility
{
    public class ColumnHelper
    {
        private static char[] pathSplitCharacters = new char[] { '/', '\\' };

        /// <summary>
        /// Both slash kinds become the platform separator, so "a/b\c" turns into "a\b\c" on
        /// Windows. Null or whitespace input is returned unchanged.
        /// </summary>
        public static string FixPathForCurrentPlatform(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
                foreach (char c in pathSplitCharacters)
                    if (c != Path.DirectorySeparatorChar)
                        path = path.Replace(c, Path.DirectorySeparatorChar);

            return path;
        }

        #region Names

        /// <summary>
        /// Each chosen name joins the occupied set, so two equal old names in one call still get
        /// distinct results.
        /// </summary>
        public static List<string> FindNames(IEnumerable<string> oldNames, IEnumerable<Columns.BaseColumnHandler> occupiedColumns)
        {
            HashSet<string> occupiedNames = new HashSet<string>();
            foreach (Columns.BaseColumnHandler handler in occupiedColumns)
                occupiedNames.Add(handler.Name);

            List<string> returnList = new List<string>();
            foreach (string name in oldNames)
                returnList.Add(FindName(name, ref occupiedNames, null));

            return returnList;
        }

        public static string FindName(string oldName, IEnumerable<Columns.BaseColumnHandler> occupiedColumns)
        {
            HashSet<string> occupiedNames = new HashSet<string>();
            foreach (Columns.BaseColumnHandler handler in occupiedColumns)
                occupiedNames.Add(handler.Name);

            return FindName(oldName, ref occupiedNames, null);
        }

        /// <summary>
        /// An empty or whitespace name becomes "COLUMN". The bare name is tried first, and the
        /// suffix then starts at 2, so with "A" occupied the result is "A_2", then "A_3". The
        /// chosen name is added to the set before returning.
        /// </summary>
        private static string FindName(string oldName, ref HashSet<string> occupiedNames, int? suffix)
        {
            if (string.IsNullOrWhiteSpace(oldName))
                oldName = "COLUMN";

            string concatenatedName;

            if (suffix == null)
            {
                concatenatedName = oldName;
                suffix = 1;
            }
            else
                concatenatedName = $"{oldName}_{suffix}";

            if (occupiedNames.Contains(concatenatedName))
                return FindName(oldName, ref occupiedNames, suffix + 1);
            else
            {
                occupiedNames.Add(concatenatedName);
                return concatenatedName;
            }
        }

        /// <summary>
        /// Each schema column contributes its name, the handler type matching its data type, and
        /// its caption as comment, all kept in column order.
        /// </summary>
        public static ColumnConnector GetColumnsFromSchema(DataTable schema, DatabaseHandler database)
        {
            int col = 0;

            string[] oldnames = new string[schema.Columns.Count];
            string[] comments = new string[schema.Columns.Count];
            Type[] columntypes = new Type[schema.Columns.Count];

            foreach (DataColumn existColumn in schema.Columns)
            {
                oldnames[col] = existColumn.ColumnName;
                columntypes[col] = Columns.BaseColumnHandler.GetCorrespondingColumnHandler(existColumn.DataType);
                comments[col] = existColumn.Caption;

                col++;
            }

            return ColumnConnector.RequestColumns(database, oldnames, columntypes, comments);
        }

        #endregion Names

        #region HistoryMapping

        /// <summary>
        /// MD5 yields exactly the 16 bytes a Guid needs, so the same column and table name always
        /// map to the same Guid.
        /// </summary>
        public static Guid CreateHistoryGuid(string colName, string tableName)
        {
            byte[] tableNameHash;
            byte[] colNameHash;

            // UTF-8 macht aus einem String eine Byte-Folge
            tableNameHash = Encoding.UTF8.GetBytes(colName + tableName);
            colNameHash = MD5.HashData(tableNameHash);

            return new Guid(colNameHash);
        }

        #endregion HistoryMapping
    }
}
