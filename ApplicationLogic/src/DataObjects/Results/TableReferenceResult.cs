/*
 * Result that points to a database table through a TableReferenceDataObject, together with a table
 * layout and an optional source parameter. Layout edits are found by comparing the layout's MD5
 * fingerprint from LayoutHelper with the last fingerprint seen. CheckLayoutChanged builds on that
 * and clears the layout's inheritance fields on a change, unless a restore is under way. The
 * data-mode flag is runtime state only.
 */
using System.Xml.Serialization;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Assignments;
 using DocumentFormat.OpenXml.Office2010.CustomUI;

namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class TableReferenceResult : BaseResult
	{
		/// <summary>
		/// A DataObject that is null or not a TableReferenceDataObject makes this throw
		/// NullReferenceException.
		/// </summary>
		public string TableName
		{
			get { return (DataObject as TableReferenceDataObject).TableName; }
		}

		public TableLayoutDataObject Layout { get; set; }
		/// <summary>
		/// Private, so XmlSerializer skips it; after loading it is empty and the first check
		/// takes the current layout as its baseline.
		/// </summary>
		private string _lastLayoutMD5Fingerprint { get; set; }
		
		[XmlIgnore]
		public bool LayoutRefreshRequired { get; set; }
		
		public string SourceParameter { get; set; }

		private bool _isDataMode;
		[XmlIgnore]
		public bool IsDataMode
		{
			get { return _isDataMode; }
		}

        protected TableReferenceResult() : base() { }

		public TableReferenceResult(string resultID, TableReferenceDataObject dataObject, 
			TableLayoutDataObject layout, Project project, string functionName, string sourceParameter = null) : base(resultID, dataObject, project, functionName)
		{
			Layout = layout;
			// Fingerprint of the layout as built, used as the baseline.
			_lastLayoutMD5Fingerprint = LayoutHelper.GetTableLayoutMD5Fingerprint(Layout);
			SourceParameter = sourceParameter;
		}

		public void SetDataModeFlag(bool value)
		{
			_isDataMode = value;
		}
		
		/// <summary>
		/// Saves the new fingerprint as a side effect. With baseline X and a layout edited to Y,
		/// the first call returns true and stores Y, and the next call returns false. A blank
		/// current fingerprint returns false without changing the baseline.
		/// </summary>
		private bool IsLayoutChanged()
		{
			if (Layout != null)
			{
				string fingerprint = LayoutHelper.GetTableLayoutMD5Fingerprint(Layout);
				
				if(string.IsNullOrWhiteSpace(_lastLayoutMD5Fingerprint))
				{
					_lastLayoutMD5Fingerprint = fingerprint;
					return false;
				}
				
				if (!string.IsNullOrWhiteSpace(fingerprint))
				{
					if(string.Equals(_lastLayoutMD5Fingerprint, fingerprint))
					   return false;
					
					_lastLayoutMD5Fingerprint = fingerprint;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Passing true keeps the inheritance settings, so a restored layout is not detached from
		/// its parent.
		/// </summary>
		public bool CheckLayoutChanged(bool flagLayoutRestore = false)
		{
			// Invalidate last LayoutInheritanceFactory prefix Data
			if (Layout != null && IsLayoutChanged())
			{
				if (flagLayoutRestore == false)
				{ 
					Layout.PullParentTableLayout = false;
					Layout.PullParentTableLayoutTabRefName = null;
					Layout.LastLayoutInheritanceFromTableRef = null;
				}

				return true;
			}
			return false;
		}
	}
}
