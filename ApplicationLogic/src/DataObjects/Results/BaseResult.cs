/*
 * Abstract base for named results produced by functions, each holding one data object. Project and
 * the property reference are not serialized, so after loading, RebuildAfterLoad must restore
 * Project and SetPropertyReference must supply the reference. Until both are present, the display
 * name falls back to Name, the export and project checks return false, the export setup is null,
 * and setters and toggles do nothing. Custom display names are not stored on the result: they live
 * in the project's result layouts, keyed by the property reference.
 */
using System.Xml.Serialization;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using Object = System.Object;

namespace ApplicationLogic.DataObjects.Results
{
	[Serializable]
	[XmlInclude(typeof(BoolResult))]
	[XmlInclude(typeof(ColumnMappingResult))]
	[XmlInclude(typeof(DateResult))]
	[XmlInclude(typeof(NumberResult))]
	[XmlInclude(typeof(TableReferenceResult))]
	[XmlInclude(typeof(TextResult))]
	[XmlInclude(typeof(ChartResult))]
	[XmlInclude(typeof(DisplayResult))]
	[XmlInclude(typeof(ExceptionResult))]
	public abstract class BaseResult
	{
        //Name of the result. If the function generates a result the name is the name of the result declared in the functionConfig.
        public string Name { get; set; }
		//Assigned Dataobject
		public BaseDataObject DataObject { get; set; }
        //Name of the Function, that created the result
        public string FunctionName { get; set; }
        
        /// <summary>
        /// Restored by the full constructor or by RebuildAfterLoad; never serialized.
        /// </summary>
        [XmlIgnore]
		public Project Project { get; protected set; }

        [XmlIgnore]
        public string DisplayName
        {
	        get { return GetDisplayName(); }
	        // A blank value removes the stored layout so that the name falls back to Name; any
	        // other value is written to the layout.
	        set
	        {
		        if (string.IsNullOrWhiteSpace(value))
		        {
			        ResetDisplayName();
			        return;
		        }
                SetDisplayName(value);
	        }
        }
        
        /// <summary>
        /// Set at most once to a non-null reference; see SetPropertyReference.
        /// </summary>
        private PropertyReference _propRef;

        [XmlIgnore]
        public PropertyReference PropRef
        {
	        get { return _propRef; }
        }

        public BaseResult()
        {
	        // Empty constructor used for serialization
        }
        
		public BaseResult(string name, BaseDataObject dataObject, Project project, string functionName)
		{
			Name = name;
			DataObject = dataObject;
			FunctionName = functionName;
			Project = project;
		}
		
		/// <summary>
		/// After loading: the result gets its project back, and so does its data object.
		/// </summary>
		public void RebuildAfterLoad(Project project)
		{
			Project = project;
			DataObject?.RebuildAfterLoad(project);
		}

		/// <summary>
		/// The first valid reference sticks: after reference A is set, passing B leaves A in place.
		/// Null or null-reference arguments are ignored.
		/// </summary>
		public void SetPropertyReference(PropertyReference propRef)
		{
			if(_propRef != null && !_propRef.IsNullReference)
				return;
				
			if(propRef != null && !propRef.IsNullReference)
				_propRef = propRef;
		}

        /// <summary>
        /// Removes the whole result layout for this reference, not only its display name.
        /// </summary>
        private void ResetDisplayName()
        {
	        if (_propRef != null && !_propRef.IsNullReference && Project != null )
	        {
                Project.RemoveResultLayout(_propRef);
	        }
        }
        
        /// <summary>
        /// Reuses an existing layout when there is one, so its other fields survive, and writes it
        /// back with AddOrReplaceResultLayout.
        /// </summary>
        private void SetDisplayName(string newValue)
        {
            if(string.IsNullOrWhiteSpace(newValue))
                return;
            
	        if ( _propRef != null && !_propRef.IsNullReference && Project != null)
	        {
				ResultLayoutDataObject resultLayout = Project.GetResultLayout(_propRef);
                
                if (resultLayout == null)
				{
					resultLayout = new ResultLayoutDataObject();
				}
                
				resultLayout.DisplayName = newValue;
                
                Project.AddOrReplaceResultLayout(_propRef, resultLayout);
	        }
        }

		[XmlIgnore]
        public bool IsExportResult
        {
	        get { return CheckExportResult(); }
        }
        
		[XmlIgnore]
        public bool IsProjectResult
        {
	        get { return CheckProjectResult(); }
        }
        
		/// <summary>
		/// Both checks below need the same three conditions before asking the project.
		/// </summary>
		private bool CheckProjectResult()
        {
            return _propRef != null && !_propRef.IsNullReference && Project != null && Project.IsProjectResult(_propRef);
        }

        private bool CheckExportResult()
        {
            return _propRef != null && !_propRef.IsNullReference && Project != null && Project.IsExportResult(_propRef);

        }

		[XmlIgnore]
		public ProjectResultExportSetupBase ExportResultSetup
		{
			get { return GetExportResultSetup(); }
		}
        
        private ProjectResultExportSetupBase GetExportResultSetup()
        {
	        if ( _propRef != null && !_propRef.IsNullReference && Project != null )
	        {
		        return Project.GetExportResultSetup(_propRef);
	        }
	        return null;
        }

		/// <summary>
		/// Hands this result to the project together with its reference; does nothing without both.
		/// </summary>
		public void ToggleExportResult()
		{
            if (_propRef != null && !_propRef.IsNullReference && Project != null)
            {
	            Project.ToogleExportResult(_propRef, this);
            }
		}
		
		/// <summary>
		/// Example: Name "Sum" with layout name "Total" gives true; without a reference,
		/// GetDisplayName returns Name, so the result is false.
		/// </summary>
		[XmlIgnore]
		public bool HasCustomDisplayName
		{
			get { return ! String.Equals(Name, GetDisplayName()); }
		}
		
		/// <summary>
		/// A blank layout name also falls back to Name.
		/// </summary>
		private string GetDisplayName()
		{
			if (_propRef != null && !_propRef.IsNullReference && Project != null)
			{
				string name = Project.GetResultLayoutDisplayName(_propRef);
				if (!string.IsNullOrWhiteSpace(name))
				{
					return name;
				}
            }
			return Name;
		}
	}
}
