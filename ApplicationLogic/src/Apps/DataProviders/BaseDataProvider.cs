using ApplicationLogic.Assignments;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using priroLix;
using NordaRa.Settings;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ApplicationLogic.Apps.DataProviders
{
    /// <summary>
    /// Abstract DataProvider object
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CalculationDataProvider))]
    [XmlInclude(typeof(ExportDataProvider))]
    [XmlInclude(typeof(ImportDataProvider))]
    [XmlInclude(typeof(FunctionCallerDataProvider))]
    public abstract class BaseDataProvider
    {

        /// <summary>
        /// Node handler of the executing app
        /// </summary>
        public AppNodeHandler NodeHandler { get; private set; }

        /// <summary>
        /// shortcut to access executing app
        /// </summary>
        public BaseApp ExecutingApp
        {
            get
            {
                // Throws if NodeHandler or its App is null; most members below rely on this
                // accessor.
                return NodeHandler.App;
            }
        }

        public BaseCancelableTask ExecutingTask { get; private set; }

        public Project Project { get; private set; }

        public DatabaseWrapper.DatabaseWrapper Database
        {
            get
            {
                // The database comes from the executing app's project, which may differ from the
                // Project property passed to the constructor.
                return ExecutingApp.Project.Database;
            }
        }

        /// <summary>
        /// Get the OS Platform (Win or Linux)
        /// </summary>
        [XmlIgnore]
        public OSPlatform GetOSPlatform
        {
            get
            {
                return EnvironmentHelper.GetOSPlatform();
            }
        }

        /// <summary>
        /// To determine if the current OS platform is Windows
        /// </summary>
        [XmlIgnore]
        public bool IsOSPlatform_Windows
        {
            get
            {
                return EnvironmentHelper.IsOSPlatform_Windows;
            }
        }

        /// <summary>
        /// To determine if the current OS platform is Linux
        /// </summary>
        [XmlIgnore]
        public bool IsOSPlatform_Linux
        {
            get
            {
                return EnvironmentHelper.IsOSPlatform_Linux;
            }
        }

        /// <summary>
        /// To determine if the current OS platform is OSX
        /// </summary>
        [XmlIgnore]
        public bool IsOSPlatform_OSX
        {
            get
            {
                return EnvironmentHelper.IsOSPlatform_OSX;
            }
        }

        /// <summary>
        /// To determine if the current OS platform is FreeBSD
        /// </summary>
        [XmlIgnore]
        public bool IsOSPlatform_FreeBSD
        {
            get
            {
                return EnvironmentHelper.IsOSPlatform_FreeBSD;
            }
        }

        [XmlIgnore]
        public UserSettings UserSettings
        {
            get
            {
                // Settings are read through Project.Application on every access, so they always
                // reflect the current values.
                return Project.Application.UserSettings;
            }
        }

        [XmlIgnore]
        public SystemSettings SystemSettings
        {
            get
            {
                return Project.Application.SystemSettings;
            }
        }

        /// <summary>
        /// To access the proxy information via Scripting
        /// </summary>
        /// <returns></returns>
        public IOaxProxyInfo GetProxyInfo()
        {
            // Returns the process-wide current proxy and does not depend on this provider's
            // project.
            return OaxProxy.Current;
        }

        /// <summary>
        /// Creates a new instance of a DataProvider object
        /// </summary>
        /// <param name="nodeHandler"></param>
        public BaseDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask executingTask)
        {
            // Stores references only; no validation is done, so null arguments surface later when
            // used.
            NodeHandler = nodeHandler;
            ExecutingTask = executingTask;
            Project = project;
        }

        /// <summary>
        /// Returns the current display value of the given id (as scriptable method)
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public string GetLocalizationDisplayValue(string itemID)
        {
            string? currentDispValue = null;

            // Reading ExecutingApp dereferences NodeHandler, so a null NodeHandler throws before
            // this null check is reached.
            if (ExecutingApp != null)
            {
                // Get the actual displayvalue of the item from the language handler
                currentDispValue = ExecutingApp.GetLocalizationDisplayValue(itemID);
            }

            // A missing or empty localized value is treated as an error, so scripts never get an
            // empty text back.
            if (string.IsNullOrEmpty(currentDispValue))
            {
                throw new OAException(string.Format("BaseDataProvider.GetLocalizationDisplayValue(): No result for given ITEM_ID '{0}'", itemID));
            }

            return currentDispValue;
        }

        /// <summary>
        /// Returns the current display value of the given message key (as scriptable method)
        /// </summary>
        /// <param name="msgKey"></param>
        /// <returns></returns>
        public string GetLocalizationDisplayValue_Message(string msgKey)
        {
            string? currentDispValue = null;

            if (ExecutingApp != null)
            {
                // Get the actual displayvalue of the item from the language handler
                currentDispValue = ExecutingApp.GetLocalizationMessageDisplayValue(msgKey);
            }

            // Missing or empty message texts throw, matching the rule for item IDs.
            if (string.IsNullOrEmpty(currentDispValue))
            {
                throw new OAException(string.Format("BaseDataProvider.GetLocalizationDisplayValue_Message(): No result for given MESSAGE_ID '{0}'", msgKey));
            }

            return currentDispValue;
        }

        public ApplicationLogic.ParameterSignatures.BaseParameterSignature GetParameterSignature(string parameterName)
        {
            // Unknown names throw ArgumentException instead of returning null.
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                return ExecutingApp.GetParameterSignature(parameterName);
            }
            else
            {
                throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
            }
        }

        /// <summary>
        /// Gets the first instance assignment of the GetParameterSignature method.
        /// </summary>
        /// <param name="parameterName">
        /// Name of the ParameterSignature.
        /// </param>
        /// <returns>
        /// The first assignment from one assigned instance (displayed as a existing line).
        /// </returns>
        public ApplicationLogic.Assignments.BaseAssignment GetParameterAssignment(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                ApplicationLogic.ParameterSignatures.BaseParameterSignature signature = ExecutingApp.GetParameterSignature(parameterName);
                // Throws ArgumentOutOfRangeException when the signature has no assignments; the
                // optional value is not consulted.
                return signature.Assignments[0];
            }
            {
                throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
            }
        }

        /// <summary>
        /// Gets a list of assignments of the GetParameterSignature method.
        /// </summary>
        /// <param name="parameterName">
        /// Name of the ParameterSignature.
        /// </param>
        /// <returns>
        /// A list of assignments from all assigned instances (displayed as a existing line).
        /// </returns>
        public List<ApplicationLogic.Assignments.BaseAssignment> GetParameterAssignments(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                // Returns the signature's own list, not a copy, so changes made by the caller
                // affect the signature.
                return ExecutingApp.GetParameterSignature(parameterName).Assignments;
            }
            else
            {
                throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
            }
        }

        /// <summary>
        /// Gets the first DataObject of a ParameterSignature
        /// </summary>
        /// <param name="parameterName">
        /// Name of the ParameterSignature.
        /// </param>
        /// <returns>
        /// The DataObject of the first instance of the ParameterSignature (first line).
        /// </returns>
        public ApplicationLogic.DataObjects.BaseDataObject GetParameterData(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                ApplicationLogic.ParameterSignatures.BaseParameterSignature parameterSignature = ExecutingApp.GetParameterSignature(parameterName);

                // Return the first value if there are any...
                List<BaseAssignment> assignments = parameterSignature.Assignments;
                // The order is first assignment, then the optional value, then null when nothing
                // is assigned and the parameter is not optional.
                if (assignments.Count > 0)
                {
                    return ExpandIfFileReference(assignments[0].FirstAssignedDataObject);
                }
                // ...otherwise check the optional assignment
                else if (parameterSignature.IsOptional)
                {
                    if (parameterSignature is TableLayoutParameterSignature)
                    {
                        // Needs a special treatment because the TableLayouts could store PlaceholderLayouts as its OptionalValue. Thus we need
                        // to translate them in real layouts, if the user wants to use the layout in a script.
                        return ((TableLayoutParameterSignature)parameterSignature).AssignOptionalValue(this.Project);
                    }
                    else if (parameterSignature is ChartLayoutParameterSignature)
                    {
                        // Needs a special treatment because the ChartLayouts could store PlaceholderLayouts as its OptionalValue. Thus we need
                        // to translate them in real layouts, if the user wants to use the layout in a script.
                        return ((ChartLayoutParameterSignature)parameterSignature).AssignOptionalValue(this.Project);
                    }
                    else
                    {
                        // All other cases...
                        return ExpandIfFileReference(parameterSignature.OptionalValue);
                    }
                }
                else
                {
                    // Null is returned despite the non-nullable return type, so scripts must check
                    // for it.
                    return null!;
                }
            }
            else
            {
                throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
            }
        }

        public List<ApplicationLogic.DataObjects.BaseDataObject> GetParameterDataValues(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                List<ApplicationLogic.DataObjects.BaseDataObject> valueList = new List<ApplicationLogic.DataObjects.BaseDataObject>();
                ApplicationLogic.ParameterSignatures.BaseParameterSignature parameterSignature = ExecutingApp.GetParameterSignature(parameterName);

                foreach (BaseAssignment assignment in parameterSignature.Assignments)
                {
                    // Expand if Listofvalues
                    if (assignment.AssignedValue is List<BaseDataObject> assignedList)
                    {
                        // List assignments are flattened, so each element becomes its own entry in
                        // the result.
                        foreach (BaseDataObject obj in assignedList)
                            valueList.Add(ExpandIfFileReference(obj));
                    }
                    // ...otherwise add the value
                    else
                        valueList.Add(ExpandIfFileReference(assignment.FirstAssignedDataObject));
                }

                // The optional value is added only when nothing is assigned, so the list is empty
                // when there is no assignment and no optional value.
                if (!parameterSignature.IsAssigned && parameterSignature.IsOptional && parameterSignature.OptionalValue.Value != null)
                {
                    // If no assignment is given and the optional value is used, add it in scripting
                    valueList.Add(ExpandIfFileReference(parameterSignature.OptionalValue));
                }

                return valueList;
            }
            else
            {
                throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
            }
        }

        /// <summary>
        /// This method expands a file reference, it they have the wrong expand status for scripting.
        /// (For better performance, the data is expanded only if needed)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private BaseDataObject ExpandIfFileReference(BaseDataObject obj)
        {
            // If a resource file should be used in scripting
            if (obj is FileReferenceDataObject fileObj)
            {
                // Returns a new expanded object each time; the stored reference is left unchanged,
                // so expansion happens only on access.
                return new FileReferenceExpandedDataObject(this.Project)
                {
                    //Copy the contents into a new expanded file object
                    Value = fileObj.Value,
                    DisplayValue = fileObj.DisplayValue
                };
            }

            // Everything that is not a file reference, including null, passes through unchanged.
            return obj;
        }

        /// <summary>
        /// This function checks whether a parameter exists or not
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns>true if ParameterSignature with given name is existing</returns>
        public bool ParamerterExists(string parameterName)
        {
            return ExecutingApp.ParameterSignatureExists(parameterName);
        }

        /// <summary>
        /// Print the given text to the console with context sensitive printing and line wrapping
        /// </summary>
        public void PrintToConsole(string text)
        {
            // Writes to standard output, not to the log.
            Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(text, true));
        }
    }
}
