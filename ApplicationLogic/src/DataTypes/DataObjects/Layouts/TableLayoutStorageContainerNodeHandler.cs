/*
 * Adapts a stored layout container to the node handler shape, exposing its name and one-line
 * description.
 */
using System;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    public class TableLayoutStorageContainerNodeHandler
        : TableLayoutStorageBaseNodeHandler
    {


        public TableLayoutStorageContainerNodeHandler(TableLayoutStorageContainer nodeItem) : base(nodeItem)
        {
        }

        /// <summary>
        /// Returns an empty string when Item is not a container, but returns null when the
        /// container has no description, because DescriptionOneLiner yields null then.
        /// </summary>
        public override String Description
        {
            get
            {
                var layoutConfigItem = Item as TableLayoutStorageContainer;
                if (layoutConfigItem != null)
                {

                    return layoutConfigItem.DescriptionOneLiner;
                }
                return "";
            }
        }

        public override String Name
        {
            get
            {
                var layoutConfigItem = Item as TableLayoutStorageContainer;
                if (layoutConfigItem != null)
                {

                    return layoutConfigItem.Name;
                }
                return "";
            }
        }

    }

}
