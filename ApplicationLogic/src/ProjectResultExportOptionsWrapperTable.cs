/*
 * Exposes the Type of a table export setup as an editable property. The constructor keeps the
 * object returned by CloneFactory.GetClone instead of the setup that was passed in. Setup returns
 * that stored object, with any edits, and Browsable(false) keeps it out of property grids.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.Helper;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    public class ProjectResultExportOptionsWrapperTable
    {
        private ProjectResultExportSetupTable _setup;

        [Browsable(false)]
        public ProjectResultExportSetupTable Setup => _setup;

        #region Type

        public ProjectResultExportSetupTableType Type
        {
            get
            {
                // Reads and writes go straight to the stored setup, so a change to Type shows up
                // in Setup right away.
                return _setup.Type;
            }

            set
            {
				_setup.Type = value;
            }
        }

        #endregion Type

        public ProjectResultExportOptionsWrapperTable(ProjectResultExportSetupTable setup)
        {
            _setup = CloneFactory<ProjectResultExportSetupTable>.GetClone(setup);
        }
    }
}
