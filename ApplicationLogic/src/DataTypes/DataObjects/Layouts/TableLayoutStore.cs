/*
 * Keeps named table layout containers in a dictionary keyed by each container's trimmed name, and
 * that dictionary is what gets serialized. Lookup, existence and removal trim the given name the
 * same way, and adding accepts only containers that pass IsValid. An observable view and a name
 * list with a leading empty entry are built on request. A fixup pass gives each column named only
 * in a layout's order or width maps its own column layout.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using NordaRa.GeneralTypes;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{

    [Serializable]
    public class TableLayoutStore
    {

        public SerializableDictionary<String, TableLayoutStorageContainer> TableLayoutContainers { get; set; }

        /// <summary>
        /// Builds a new collection on each read, so changes to the returned collection never reach
        /// the store; it is skipped by XML serialization.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TableLayoutStorageContainer> LayoutContainers
        {
            get
            {
                var retObj = new ObservableCollection<TableLayoutStorageContainer>();

                foreach (var layoutContainerKeyName in TableLayoutContainers.Keys)
                {
                    retObj.Add(TableLayoutContainers[layoutContainerKeyName]);
                }

                return retObj;
            }
        }



        public TableLayoutStore()
        {
            TableLayoutContainers = new SerializableDictionary<String, TableLayoutStorageContainer>();
        }


        /// <summary>
        /// For each stored layout, names in the order or width maps that GetColumnNames does not
        /// return get a new ColumnLayoutDataObject carrying just the name; order entries A and B
        /// with only A among the layouts add one layout for B. The set keeps a name found in both
        /// maps from being added twice, and ColumnLayouts must not be null when anything is added.
        /// </summary>
        public void FixupTableLayoutContainerPosWidthEntries()
        {
            foreach (var tableLayoutContainerName in TableLayoutContainers.Keys)
            {
                var tableLayoutContainerItem = TableLayoutContainers[tableLayoutContainerName];
                if (tableLayoutContainerItem is not null)
                {
                    var tableLayoutDO = tableLayoutContainerItem.TableLayout;
                    if (tableLayoutDO is not null)
                    {
                        var colNames = tableLayoutDO.GetColumnNames();
                        var colNamesToBeAdded = new HashSet<String>();
                        if (tableLayoutDO.ColumnOrder is not null && tableLayoutDO.ColumnOrder.Count > 0)
                        {
                            foreach(var colNameOrder in tableLayoutDO.ColumnOrder.Keys)
                            {
                                if (!colNames.Contains(colNameOrder))
                                {
                                    colNamesToBeAdded.Add(colNameOrder);
                                }
                            }
                        }

                        if (tableLayoutDO.ColumnWidths is not null && tableLayoutDO.ColumnWidths.Count > 0)
                        {
                            foreach (var colNameWidth in tableLayoutDO.ColumnWidths.Keys)
                            {
                                if (!colNames.Contains(colNameWidth))
                                {
                                    colNamesToBeAdded.Add(colNameWidth);
                                }
                            }
                        }

                        foreach (var colNameToBeAdded in colNamesToBeAdded)
                        {
                            var colLayoutItem = new ApplicationLogic.DataObjects.ColumnLayoutDataObject()
                            {
                                ColumnName = colNameToBeAdded
                            };

                            tableLayoutDO.ColumnLayouts.Add(colLayoutItem);
                        }

                    }
                }
            }

        }


        public void Clear()
        {

            TableLayoutContainers.Clear();
        }


        /// <summary>
        /// The name is trimmed before lookup, matching how keys are stored; null, empty or unknown
        /// names give null.
        /// </summary>
        public TableLayoutStorageContainer GetTableLayoutContainer(String name)
        {

            if (TableLayoutContainers is not null &&
                (String.IsNullOrEmpty(name) == false)
                )
            {
                String localName = name.Trim();
                if (TableLayoutContainers.ContainsKey(localName))
                {
                    return TableLayoutContainers[localName];
                }
            }

            return null;
        }

        public String GetTableLayoutContainerDescription(String name)
        {
            if (TableLayoutContainers is not null &&
                (String.IsNullOrEmpty(name) == false)
                )
            {
                String localName = name.Trim();
                if (TableLayoutContainers.ContainsKey(localName))
                {
                    return TableLayoutContainers[localName].Description;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the container under its trimmed name. Returns false for null or invalid
        /// containers, and for an existing name unless flag_overwrite is set, in which case the old
        /// container is replaced.
        /// </summary>
        public Boolean AddTableLayoutContainer(TableLayoutStorageContainer container, Boolean flag_overwrite = false)
        {

            if (TableLayoutContainers is not null && (container is not null) && container.IsValid())
            {
                String name = container.GetName();

                if (!TableLayoutContainers.ContainsKey(name))
                {
                    TableLayoutContainers.Add(name, container);

                    return true;
                }
                else if (flag_overwrite)
                {
                    TableLayoutContainers[name] = container;

                    return true;
                }
            }

            return false;
        }


        [XmlIgnore]
        public int Count
        {
            get
            {
                if (TableLayoutContainers is not null)
                {
                    return TableLayoutContainers.Count;
                }

                return 0;
            }
        }


        /// <summary>
        /// Trims the name like the lookups; true only when an entry was removed.
        /// </summary>
        public Boolean RemoveTableLayoutContainer(String name)
        {

            if (TableLayoutContainers is not null &&
                (String.IsNullOrEmpty(name) == false)
                )
            {
                String localName = name.Trim();
                if (TableLayoutContainers.ContainsKey(localName))
                {
                    TableLayoutContainers.Remove(localName);

                    return true;
                }
            }

            return false;
        }


        public Boolean ContainerExists(String name)
        {

            if (TableLayoutContainers is not null && (String.IsNullOrEmpty(name) == false))
            {
                var localName = name.Trim();

                return TableLayoutContainers.ContainsKey(localName);
            }

            return false;
        }

        /// <summary>
        /// An empty string is always inserted first, even for an empty store, so keys A and B give
        /// an empty entry followed by the keys.
        /// </summary>
        public String[] GetLayoutContainerNames()
        {
            var retObj = new List<String>();
            if (TableLayoutContainers is not null && TableLayoutContainers.Count > 0)
            {
                retObj.AddRange(TableLayoutContainers.Keys);
            }

            retObj.Insert(0, "");

            return retObj.ToArray();
        }
    }
}
