/*
 * Supplies node handlers that give a stored layout, or one column in it, a name and a description
 * text. The base class only holds the wrapped object in Item. The column handler reads a column
 * layout from Item and shows its position, width and data format. Through a separately assigned
 * ParentContainerHandler, it also finds the column's recorded type name in the parent container.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ApplicationLogic.DataObjects;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    public abstract class TableLayoutStorageBaseNodeHandler
    {



        public abstract String Name { get; }

        public abstract String Description { get; }

        /// <summary>
        /// Held as Object, so each derived handler checks for its own expected type and falls back
        /// to an empty string when Item is something else.
        /// </summary>
        public Object Item { get; set; }



        public TableLayoutStorageBaseNodeHandler(Object nodeItem)
        {
            Item = nodeItem;
        }
    }


    public class TableLayoutStorageColumnNodeHandler
        : TableLayoutStorageBaseNodeHandler
    {


        /// <summary>
        /// NaN and -1 mean no width or position was given, and LayoutInfo leaves those parts out.
        /// </summary>
        private double _width = double.NaN;
        private int _pos = -1;
        /// <summary>
        /// Matches a leading System. prefix; String.Format with no arguments returns the pattern
        /// unchanged.
        /// </summary>
        private Regex rx_removeTypePrefix =
            new Regex(String.Format(@"^System\."));




        public TableLayoutStorageContainerNodeHandler ParentContainerHandler { get; set; }


        /// <summary>
        /// A hidden column shows only the hidden label. Otherwise the parts that are set are
        /// joined, so position 3, width 120 and format N2 give [Pos: 3 | W: 120 | Form: N2], and a
        /// column with none of them gives an empty string.
        /// </summary>
        public String LayoutInfo
        {
            get
            {

                var colLayoutDO = Item as ColumnLayoutDataObject;
                if (colLayoutDO != null)
                {
                    if (colLayoutDO.Hidden == true)
                    {
                        return Application.LanguageHandler.AllText.Labels.T_ColumnHidden;
                    }
                }


                List<String> infoList =
                    new List<string>();

                if (_pos != -1)
                {
                    infoList.Add(String.Format("Pos: {0}", _pos));
                }
                if (double.IsNaN(_width) == false)
                {
                    infoList.Add(String.Format("W: {0}", _width));
                }

                if (colLayoutDO is ColumnLayoutDataObject colLayout &&
                    (String.IsNullOrEmpty(colLayout.DataFormat) == false))
                {
                    infoList.Add(String.Format("Form: {0}", colLayout.DataFormat));
                }

                if (infoList.Count > 0)
                {
                    String infoText = String.Join(" | ", infoList).Trim();
                    return String.Format("[{0}]", infoText);
                }

                return "";

            }
        }

        /// <summary>
        /// Looks up the raw column name in the parent container's ColumnTypes and strips a leading
        /// System. prefix, so System.String becomes String. Returns null when
        /// ParentContainerHandler is unset, the name is unknown or the type name is blank.
        /// </summary>
        public String ColumnTypeInfo
        {
            get
            {
                String typeName = null;
                if ((String.IsNullOrWhiteSpace(OrgColumnName) == false) &&
                    (ParentContainerHandler is not null) &&
                    (ParentContainerHandler.Item is TableLayoutStorageContainer layoutStorageContainer) &&
                    (layoutStorageContainer.ColumnTypes is not null) &&
                    (layoutStorageContainer.ColumnTypes.ContainsKey(OrgColumnName))
                   )
                {
                    typeName = layoutStorageContainer.ColumnTypes[OrgColumnName];
                }

                if (String.IsNullOrWhiteSpace(typeName) == false)
                {
                    return rx_removeTypePrefix.Replace(typeName, "").Trim();
                }

                return null;
            }
        }


        public override String Description
        {
            get
            {
                return LayoutInfo;
            }
        }

        private String OrgColumnName
        {
            get
            {
                var colLayoutDO = Item as ColumnLayoutDataObject;
                if (colLayoutDO != null)
                {

                    return colLayoutDO.ColumnName;
                }
                return "";
            }
        }

        /// <summary>
        /// Shows the display name and column name together when a display name is set, for example
        /// Total [Amount_1], and otherwise the column name alone.
        /// </summary>
        public override String Name
        {
            get
            {
                var colLayoutDO = Item as ColumnLayoutDataObject;
                if (colLayoutDO != null)
                {
                    if (String.IsNullOrEmpty(colLayoutDO.ColumnDisplayName) == false) 
                    {
                        return String.Format("{0} [{1}]", colLayoutDO.ColumnDisplayName, colLayoutDO.ColumnName);
                    }
                    else
                    {
                        return colLayoutDO.ColumnName;
                    }
                }
                return "";
            }
        }

        public TableLayoutStorageColumnNodeHandler(ColumnLayoutDataObject nodeItem, double width, int pos)
            : base(nodeItem)
        {
            _width = width;
            _pos = pos;
        }
    }

}
