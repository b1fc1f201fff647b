using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Tree;

using NordaRa.Attributes;

using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using static NordaRa.Common.XMLFunctions;

namespace ApplicationLogic.ParameterSignatures
{
	/// <summary>
	/// Base class for all parameter signatures. Do not use this base class directly, use derived classes.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(BoolParameterSignature))]
	[XmlInclude(typeof(ColumnMappingParameterSignature))]
	[XmlInclude(typeof(ObjectParameterSignature))]
	[XmlInclude(typeof(TableReferenceParameterSignature))]
	[XmlInclude(typeof(ValueListParameterSignature))]
	[XmlInclude(typeof(LayoutParameterSignature))]
	[XmlInclude(typeof(ChartParameterSignature))]
	[XmlInclude(typeof(PasswordParameterSignature))]
	public abstract class BaseParameterSignature
	{
		#region +++++ constructors +++++
		/// <summary>
		/// Constructor for serialization.
		/// </summary>
		protected BaseParameterSignature()
		{
		}

		/// <summary>
		/// Constructor of base parameter signature.
		/// </summary>
		/// <param name="name"> The internal name of the parameter, e.g. in scripts. </param>
		/// <param name="id"> The unique ID of the parameter within its app. </param>
		public BaseParameterSignature(string name, long id)
		{
			// This constructor turns on default, history and context values. The parameterless
			// serialization constructor leaves them at the property initializers, which are all
			// false.
			Name = name;
			ID = id;
			// set default values
			UseDefaultValue = true;
			UseAssignmentHistroy = true;
			UseContextValue = true;
			IsHidden = false;
			Assignments = new List<BaseAssignment>();
		}
		#endregion

		#region +++++ properties and local attributes ++++

		/// <summary>
		/// Gets or sets the parameter name (used by e.g. scripts).
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Caption of the parameter in the UI. Can be localized.
		/// </summary>
		[Localizable(true)]
		public string Text { get; set; }

		/// <summary>
		/// Description of the parameter in the UI. Can be localized.
		/// </summary>
		[Localizable(true)]
		public string Description { get; set; }

		/// <summary>
		/// Subdescription/usage description of the parameter in the UI. Can be localized.
		/// </summary>
		[Localizable(true)]
		public string SubDescription { get; set; }

		/// <summary>
		/// ID of the parameter. Must be unique in the app.
		/// </summary>
		public long ID { get; set; }

		/// <summary>
		///  Type of the data object that can be assigned to this parameter signature. Abstract.
		/// </summary>
		[ExcludeFromSignature]
		public abstract Type DataObjectType { get; }

		/// <summary>
		/// Icon key of the UI element that visualizes this type of parameter.
		/// </summary>
		[ExcludeFromSignature]
		public abstract string ImageKey { get; }

		/// <summary>
		/// List of assignments to this parameter.
		/// </summary>
		[ExcludeFromSignature]
		public List<BaseAssignment> Assignments { get; set; }

		/// <summary>
		/// True, if the parameter must not be assigned.
		/// </summary>
		public bool IsOptional { get; set; } = false;

		/// <summary>
		/// Optional value to be assigned, if no other value was used.
		/// </summary>
		public BaseDataObject OptionalValue { get; set; } = null;

		/// <summary>
		/// Maximum number of assignments for this parameter.
		/// If number > 1, this parameter assigns a list/array of values.
		/// </summary>
		public int MaxAssignments { get; set; }

		/// <summary>
		/// True, if the parameter can be referenced.
		/// </summary>
		public bool CanBeReferenced { get; set; }

		/// <summary>
		/// True, if the parameter must be assigned by an reference.
		/// </summary>
		public bool MustBeReferenced { get; set; } = false;

		/// <summary>
		/// Applies for: IntListParameterSignature, TextListParameterSignature. If true, the list items must be assigned by an reference.
		/// </summary>
		public bool ListItemsMustBeReferenced { get; set; } = false;

		/// <summary>
		/// Default value for this parameter signature.
		/// </summary>
		public BaseDataObject DefaultValue { get; set; } = null;

		/// <summary>
		/// Apply the default value for this parameter signature.
		/// </summary>
		public bool UseDefaultValue { get; set; } = false;

		/// <summary>
		/// Use the value of the last assignment to this parameter signature.
		/// </summary>
		public bool UseAssignmentHistroy { get; set; } = false;

		/// <summary>
		/// Use the value of the given context object (e.g. a row number of a table).
		/// </summary>
		public bool UseContextValue { get; set; } = false;

		/// <summary>
		/// True, if the parameter signature should be hidden in the installer app UI.
		/// </summary>
		public bool IsHidden { get; set; } = false;

		/// <summary>
		/// True, if the value is confidential: it is never handed to an AI client (MCP).
		/// </summary>
		public bool IsSensible { get; set; } = false;

		/// <summary>
		/// Optional, language-independent plausibility validation function for parameter values.
		/// </summary>
		[Localizable(false)]
		public string PlausibilityFunction { get; set; }

		/// <summary>
		/// True, if the parameter is assigned by a value or an reference.
		/// </summary>
		[ExcludeFromSignature]
		public bool IsAssigned
		{
			get
			{
				// A null Assignments list counts as unassigned instead of throwing.
				return this.Assignments != null && this.Assignments.Count > 0;
			}
		}

		/// <summary>
		/// True, if the parameter is an array of values.
		/// </summary>
		[ExcludeFromSignature]
		public bool IsArray
		{
			get
			{
				// valid if 'max. assignments' is greater than one
				return MaxAssignments > 1;
			}
		}
		#endregion

		#region +++++ properties and local attributes - localized versions with signing ++++
		/// <summary>
		/// Parent App to which the parameter signature belongs to.
		/// </summary>
		[XmlIgnore]
		public BaseApp ParentApp { get; private set; } = null;

		/// <summary>
		/// Setter function of the parent app that is initialized by the ParameterSignatureCollection for every parameter within that collection.
		/// </summary>
		/// <param name="app"> Expects the parent app (where the ParameterSignatureCollection is member of). </param>
		public void SetParentApp(BaseApp app)
		{
			if (app != null)
			{
				// A null app is ignored, so an existing parent is never cleared.
				ParentApp = app;
			}
		}

		/// <summary>
		/// Returns the Text property localized if there is a localized value in the parent app.
		/// </summary>
		[XmlIgnore]
		public string DisplayName
		{
			get
			{
				if (ParentApp != null)
				{
					// Localization keys have the form "Name|Text". A null lookup falls back to
					// Text, then to Name, so the caption is never empty while Name is set.
					string lookUp = ParentApp.GetLocalizationDisplayValue($"{Name}|Text");
					if (lookUp != null)
					{
						return lookUp;
					}
				}
				if (!String.IsNullOrEmpty(Text))
				{
					return Text;
				}
				return Name;
			}
		}

		/// <summary>
		/// Returns the Description property localized if there is a localized value in the parent app.
		/// </summary>
		[XmlIgnore]
		public string DescriptionLocalized
		{
			get
			{
				if (ParentApp != null)
				{
					string lookUp = ParentApp.GetLocalizationDisplayValue($"{Name}|Description");
					if (lookUp != null)
					{
						return lookUp;
					}
				}
				return Description;
			}
		}

		/// <summary>
		/// Returns the SubDescription property localized if there is a localized value in the parent app.
		/// </summary>
		[XmlIgnore]
		public string SubDescriptionLocalized
		{
			get
			{
				if (ParentApp != null)
				{
					string lookUp = ParentApp.GetLocalizationDisplayValue($"{Name}|SubDescription");
					if (lookUp != null)
					{
						return lookUp;
					}
				}
				return SubDescription;
			}
		}

		/// <summary>
		/// Returns at most one badge: the first one marked local, because the loop stops after the
		/// first match.
		/// </summary>
		[XmlIgnore]
		public ObservableCollection<ReferenceBadgeData> ReferenceBadgeListLocalOnly
		{
			get 
			{ 
				ObservableCollection<ReferenceBadgeData> localBadgeData = new ObservableCollection<ReferenceBadgeData>();

				if (ReferenceBadgeList != null && ReferenceBadgeList.Count > 0)
				{
					foreach (var item in ReferenceBadgeList) 
					{
						if ((item != null) && (item.IsLocalRefBadge)) 
						{ 
							localBadgeData.Add(item);
							// Stops after the first local badge, so later local badges are not
							// included.
							break;  
						} 
					}
				}
				return localBadgeData;
			}
		}

		/// <summary>
		/// Wraps the matching badge in a new collection, which is empty when no badge matches the
		/// node ID.
		/// </summary>
		public ObservableCollection<ReferenceBadgeData> ReferenceBadgeListOneNodeOnly(string nodeID)
		{
			ObservableCollection<ReferenceBadgeData> localBadgeData = new ObservableCollection<ReferenceBadgeData>();

			ReferenceBadgeData badgeDataByNode = GetBadgeDataForNodeID(nodeID);
			if (badgeDataByNode != null)
			{
				localBadgeData.Add(badgeDataByNode);
			}
			return localBadgeData;
		}

		/// <summary>
		/// Returns the first badge whose referenced node ID equals nodeID (case-sensitive), or null
		/// when nodeID is empty or nothing matches.
		/// </summary>
		public ReferenceBadgeData GetBadgeDataForNodeID(string nodeID)
		{
			if (!String.IsNullOrEmpty(nodeID) && ReferenceBadgeList != null && ReferenceBadgeList.Count > 0) 
			{
				foreach (var item in ReferenceBadgeList)
				{
					if (item != null && item.nodeReference != null && nodeID.Equals(item.nodeReference.NodeID))
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Flags the badge as local when its node is the parent app node of the given handler; in
		/// every other case it is flagged as a parameter reference. It is then added without a
		/// duplicate check.
		/// </summary>
		public void AddBadgeData(ExecutableNodeHandler nodeHandler, ReferenceBadgeData newBadgeData)
		{
			if (newBadgeData != null) 
			{ 
				var appNodeHandler = nodeHandler as AppNodeHandler;
				if (appNodeHandler != null && appNodeHandler.ParentHandler != null) 
				{ 
					var appNodeHandlerParent = appNodeHandler.ParentHandler as AppNodeHandler;
					if (appNodeHandlerParent != null) 
					{
						// Throws if the badge has no nodeReference, because only newBadgeData
						// itself is null-checked.
						if (newBadgeData.nodeReference.NodeID.Equals(appNodeHandlerParent.LocalID))
						{
							newBadgeData.IsLocalRefBadge = true;
						}
						else
						{
							newBadgeData.IsParameterRefBadge = true;
						}
					}
					else
					{
						newBadgeData.IsParameterRefBadge = true;
					}
				}
				else
				{
					newBadgeData.IsParameterRefBadge = true;
				}
				ReferenceBadgeList.Add(newBadgeData); 
			}
		}

		/// <summary>
		/// Not serialized and has no setter, so badges exist only at runtime and are missing after
		/// Clone.
		/// </summary>
		[XmlIgnore]
		public ObservableCollection<ReferenceBadgeData> ReferenceBadgeList { get; } = new ObservableCollection<ReferenceBadgeData>();

		#endregion
		#region +++++ abstract methods +++++
		/// <summary>
		/// Validates all assigned data objects contains valid values and stores the validation results in an ValidationStatus object.
		/// </summary>
		/// <returns> Returns a ValidationStatus object with a nested list of validation stati and a worst validation status code. </returns>
		public abstract ValidationStatus ValidateAssignments();

		/// <summary>
		/// Checks, if the parameter signature accepts the given type for assignment.
		/// </summary>
		/// <param name="value"> Input value for checking against parameter type. </param>
		/// <param name="colType"> Column type according to the type enum. </param>
		public abstract bool AcceptsValue(object value, Type colType);

		/// <summary>
		/// Creates an data object with the given data type and name. Some signatures doesn't handle all object names, so
		/// the method expects all additional information for the data object's creation.
		/// </summary>
		/// <param name="value"> Input value to set as assignment data. </param>
		/// <param name="tableName"> Specific input value for table data assignment. </param>
		/// <param name="columnName"> Specific input value for column data assignment. </param>
		/// <param name="colType"> Specific input value for column data type assignment. </param>
		/// <param name="rference"> Specific input value for column reference assignment. </param>
		/// <param name="project"> Expects the application project as type ApplicationLogic.Project. </param>
		/// <returns> Returns an data object of type ApplicationLogic.DataObjects.BaseDataObject. </returns>
		public abstract BaseDataObject AssignValue(object value, string tableName, string columnName, Type colType, PropertyReference rference, Project project);
		#endregion

		#region +++++ methods (XML serializable) +++++

		/// <summary>
		/// Adds an assignment to the signature, without any checks. For internal use only.
		/// </summary>
		/// <param name="assignment"> Reference to an assignment object (ReferenceAssignment or ValueAssignment). </param>
		/// <param name="transferFrom"> Reference to the app that gives away this object assignment. </param>
		public void ImportAssignment(BaseAssignment assignment, BaseApp transferFrom)
		{
			// Column mappings that can sort but arrive without sort settings get a default setup
			// before they are stored, with the direction taken from the source app where one can
			// be derived.
			if (this is ColumnMappingParameterSignature asParamColSig && asParamColSig.CanSort) 
			{ 
				ColumnMappingDataObject asColMapDataObject = assignment.DataObject as ColumnMappingDataObject;
				if (asColMapDataObject != null && asColMapDataObject.SortSetup == null)
				{
					// Throws if assignment is null, or if transferFrom is null, when this branch
					// runs.
					asColMapDataObject.CreateDefaultSortSetup(this.GetSortModeFromPreviousSortApp(transferFrom));
				}
			}

			Assignments.Add(assignment);
		}

		private SortSettings.SortMode GetSortModeFromPreviousSortApp(BaseApp transferFrom) 
		{
			SortSettings.SortMode order = SortSettings.SortMode.Ascending;
			// Only that app's GlobalID, at version 2.1 or below, is examined. VersionString must
			// parse as a Version, otherwise this throws.
			if (string.Equals(transferFrom.GlobalID, "sortieren_a572bea0-6975-4982-b48c-9b8d372bbca7") && new Version(transferFrom.VersionString).CompareTo(new Version("2.1")) <= 0)
			{
				BaseParameterSignature parameterOrder = transferFrom.GetParameterSignature("order");
				if (parameterOrder != null) 
				{
					BoolParameterSignature boolParameterOrder = parameterOrder as BoolParameterSignature;
					if (boolParameterOrder != null && boolParameterOrder.IsAssigned) 
					{ 
						BoolDataObject assignOrderValue =  boolParameterOrder.Assignments[0].AssignedValue as BoolDataObject;
						// Only an assigned false for "order" gives Descending. Anything else,
						// including a missing or null value, keeps Ascending.
						if (assignOrderValue != null && ! ((bool)assignOrderValue.Value)) 
						{
							return SortSettings.SortMode.Descending;
						}
					}
				}
			}
			return order;
		}

		/// <summary>
		/// Connects an app reference assignment with this parameter signature.
		/// </summary>
		/// <param name="appID"> ID of the referenced app node. </param>
		/// <param name="project"> Project of the reference (type ApplicationLogic.Project). </param>
		public void AssignAppReference(string appID, Project project)
		{
			AppNodeReference reference = new AppNodeReference(appID);
			ReferenceAssignment assignment = new ReferenceAssignment(reference, project);
			AddAssignment(assignment);
		}

		/// <summary>
		/// Connects a property reference assignment with this parameter signature.
		/// </summary>
		/// <param name="appID"> ID of the referenced app node. </param>
		/// <param name="itemID"> ID of the referenced property. </param>
		/// <param name="project"> Project of the reference (type ApplicationLogic.Project). </param>
		public void AssignPropertyReference(string appID, string itemID, Project project)
		{
			PropertyReference reference = new PropertyReference(appID, itemID);
			ReferenceAssignment assignment = new ReferenceAssignment(reference, project);
			AddAssignment(assignment);
		}

		/// <summary>
		/// Connects a parameter reference assignment with this parameter signature.
		/// </summary>
		/// <param name="appID"> ID of the referenced app node. </param>
		/// <param name="itemID"> ID of the referenced parameter. </param>
		/// <param name="project"> Project of the reference (type ApplicationLogic.Project). </param>
		public void AssignParameterReference(string appID, string itemID, Project project)
		{
			// get app reference
			ParameterReference reference = new ParameterReference(appID, itemID);
			ReferenceAssignment assignment = new ReferenceAssignment(reference, project);
			AddAssignment(assignment);
		}

		/// <summary>
		/// Finds dependency hierarchy including the entire dependency chain along nodes and parameters in the project structure.
		/// A reference back onto the chain being followed (a cycle) is not followed again.
		/// </summary>
		/// <param name="project"> The ProjectData of the installation project. </param>
		/// <param name="dependencies"> A reference to a list for restoring the dependencies. </param>
		/// <param name="counter"> The current dependendency depth, starting by zero. </param>
		/// <param name="path"> The nodes of the chain being followed (null at the start). </param>
		public void FindDependencies(Project project, in List<(int, AppNodeHandler)> dependencies, int counter, HashSet<AppNodeHandler> path = null)
		{
			NordaRa.Logging.TraceEnterMethods();
			path ??= new HashSet<AppNodeHandler>();

			foreach (var assignment in Assignments)
			{
				// Only references that currently report a missing target are followed, except on
				// object parameters, where every assignment is examined.
				if (assignment.IsValid().Code == ValidationStatus.ValidationCode.ReferencedObjectMissing || this is ObjectParameterSignature)
				{
					List<AppNodeReference> references = null;
					ReferenceAssignment referenceAssignment = assignment as ReferenceAssignment;
					if (referenceAssignment != null)
					{
						references = new List<AppNodeReference> { referenceAssignment.Reference };
					}

					PropertyReferenceDataObject propertyReferenceAssignment = assignment.AssignedValue as PropertyReferenceDataObject;
					if (propertyReferenceAssignment != null)
					{
						// When both apply, the invalid references inside the property reference
						// replace the single reference taken from the reference assignment.
						references = propertyReferenceAssignment.GetInvalidReferences();
					}

					if (references is not null && references.Count > 0)
					{
						foreach (var reference in references)
						{
							// the referenced node
							var node = reference.GetReferencedNode(project);
							// A missing node has nothing to run; one already on the chain would never end.
							if (node == null || path.Contains(node))
							{
								continue;
							}

							// check for an existing dependency
							var stored = dependencies.Find(x => x.Item2.LocalID == node.LocalID);
							// Find returns default((0,null)) on no match, which is how the branch
							// below tells "not stored" apart from "stored".
							var (depth, match) = stored;

							// if node not yet stored
							if (depth == 0 && match == null)
							{
								// scope of the dependency in project node structure 
								dependencies.Add((counter, node));
							}

							// if the referenced node is already stored,
							// then delete it from the recent node position and store it as current node
							// with the scope parameter that leads to the deepest dependency depth
							else
							{
								// A node that is met again is moved to the end and given the
								// current depth, so the last visit decides its depth and its
								// position.
								dependencies.Remove(stored);
								dependencies.Add((counter, node));
							}

							// finds all parameters of this node that references other nodes by objects
							path.Add(node);
							foreach (var param in node.App.ParameterSignatures)
							{
								// Recurses with depth + 1.
								param.FindDependencies(project, in dependencies, counter + 1, path);
							}
							path.Remove(node);
						}
					}
				}
			}
			NordaRa.Logging.TraceLeaveMethods();
		}

		/// <summary>
		/// Clones the signature attributes.
		/// </summary>
		/// <param name="withAssignments"> True clones the assignments, too. </param>
		/// <returns> A deep clone of the base parameter signature. </returns>
		public BaseParameterSignature Clone(bool withAssignments)
		{
			// Deep copy by XML round trip, so XmlIgnore members such as ParentApp and the badge
			// list are not carried over.
			BaseParameterSignature paramSig = StringToObject(ObjectToString(this, Application.EXTRA_TYPES), this.GetType(), Application.EXTRA_TYPES) as BaseParameterSignature;
			if (!withAssignments)
			{
				// Assignments are cleared on the copy only; the original keeps its own.
				paramSig?.Assignments?.Clear();
			}
			return paramSig;
		}

		/// <summary>
		/// Assigns the default value to this parameter.
		/// </summary>
		/// <returns> The default value as an ApplicationLogic.DataObjects.BaseDataObject object. Can be null. </returns>
		public virtual BaseDataObject AssignDefaultValue(Project project)
		{
			// A clone is stored as the assignment, but the original DefaultValue is returned, not
			// the clone that was assigned.
			BaseDataObject value = DefaultValue?.Clone();
			if (value != null)
			{
				AddAssignment(new ValueAssignment(value, project));
			}
			return DefaultValue;
		}

		/// <summary>
		/// Assigns the optional value to this parameter.
		/// </summary>
		/// <returns> The assigned optional value as an ApplicationLogic.DataObjects.BaseDataObject object. </returns>
		public virtual BaseDataObject AssignOptionalValue(Project project)
		{
			BaseDataObject value = OptionalValue?.Clone();
			// Unlike the default-value path, an assignment is added even when OptionalValue is
			// null, so the parameter counts as assigned with a null value.
			AddAssignment(new ValueAssignment(value, project));
			return value;
		}
		/// <summary>
		/// Adds an assignment to the parameter signature list.
		/// </summary>
		/// <param name="assignment"> The parameter signature assignment. </param>
		public void AddAssignment(BaseAssignment assignment)
		{
			Assignments.Add(assignment);
		}

		/// <summary>
		/// Removes an assignment from the parameter signature list.
		/// </summary>
		/// <param name="assignment"> The assignment to remove. </param>
		public void RemoveAssignment(BaseAssignment assignment)
		{
			Assignments.Remove(assignment);
		}

		/// <summary>
		/// Removes all assignments.
		/// </summary>
		public void RemoveAllAssignments()
		{
			Assignments.Clear();
		}

		/// <summary>
		/// Gets the assigned data object of this parameter signature.
		/// </summary>
		public BaseDataObject GetAssignedDataObject()
		{
			if (IsAssigned)
			{
				// Only the first assignment is returned, even for array parameters.
				return Assignments[0].DataObject;
			}
			else if (IsOptional)
			{
				return OptionalValue;
			}
			return null;
		}
        #endregion

        #region +++++ methods (non XML serializable) +++++
        /// <summary>
        /// Assigns a simple value to the signature, e.g. for initializing parameter signature defaults.
        /// </summary>
        /// <param name="value"> The assignment value. </param>
		public BaseDataObject AssignValue(object value)
		{
			// All table, column, type, reference and project arguments are null, so derived
			// AssignValue implementations must accept nulls for them.
			return AssignValue(value, null, null, null, null, null);
		}
		#endregion
	}
}
