/*
 * Presents one parameter signature as a node in the project tree, deriving its display text,
 * status icon, project-parameter icon and tooltip from the signature's assignments. GetReferences
 * scans those assignments for app node references and refills the _refNodeIDs cache, which
 * HasRefNodeID, HasRef and RefNodeIDs only read, so those report nothing until GetReferences has
 * run. References come from direct reference assignments, from a public Reference property on an
 * assigned value found by reflection, and from reference filter assignments inside column
 * mappings. For file reference parameters, the tooltip turns a relative path into a full path
 * using the project working directory, the project save-file directory or the application startup
 * path. UpdateAll, RemoveAllAssignments and ToggleProjectParameter raise property notifications
 * through UpdateProperty.
 */
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using Microsoft.VisualBasic;
using NordaRa;
using NordaRa.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using static ApplicationLogic.DataTypes.Validation.ValidationStatus;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A node handler for parameter nodes in the project tree.
    /// </summary>
    [Serializable]
    public sealed class ParameterNodeHandler : BaseNodeHandler
    {
        //Data that needs to be (de)serialized
        //======================
        public BaseParameterSignature ParameterSignature { get; set; }
        public override string DisplayName { get; set; }

        //background properties (maybe need to be serialized?)
        //======================
        public string ImageKey { get { return ParameterSignature.ImageKey; } }
        public int ImageSize { get { return 16; } }
        public int ImageSizeLarge { get { return 48; } }
        /// <summary>
        /// No image bytes are supplied in either size; apart from the fixed sizes, the only image
        /// information this handler gives is ImageKey, taken from the signature.
        /// </summary>
        public override byte[] DisplayImageBytes { get { return Array.Empty<byte>(); } }
        public override byte[] LargeDisplayImageBytes { get { return Array.Empty<byte>(); } }
        /// <summary>
        /// The node's item is the signature object itself, not a copy or wrapper.
        /// </summary>
        public override object? Item { get { return ParameterSignature; } }
        [XmlIgnore]
        public ObservableCollection<ReferenceBadgeData> ReferenceBadgeList
        {
            get
            {
                // Without a signature, each read returns a new empty collection, so anything added
                // to it is lost and a binding sees a different instance on every read.
                if (ParameterSignature == null) return new ObservableCollection<ReferenceBadgeData>();
                return ParameterSignature.ReferenceBadgeList;
            }
        }

        //(need) references caching
        private List<AppNodeReference> _refNodeIDs = new List<AppNodeReference>();

        //Properties not needing backing fields
        //=====================================
        [XmlIgnore]
        public string LocalID { get; private set; }
        /// <summary>
        /// Leaves LocalID null; LocalID is XmlIgnore with a private setter, so only the public
        /// constructor can set it, and RebuildNodesAfterLoad restores only Project.
        /// </summary>
        internal ParameterNodeHandler() { }

        public ParameterNodeHandler(string localID, BaseParameterSignature parameterSignature, string displayName,
            Project project) : base(project)
        {
            LocalID = localID;
            ParameterSignature = parameterSignature;
            DisplayName = displayName;
        }

        //Data update
        public List<AppNodeReference> RefNodeIDs { get { return _refNodeIDs; } }

        /// <summary>
        /// Linear scan of the cache with string.Equals, which is ordinal and case-sensitive; a null
        /// or empty id, or an empty cache, gives false.
        /// </summary>
        public bool HasRefNodeID(string lookforID)
        {
            if (_refNodeIDs.Count > 0 && !string.IsNullOrEmpty(lookforID))
            {
                foreach (AppNodeReference refNodeID in _refNodeIDs)
                {
                    if (lookforID.Equals(refNodeID.NodeID)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches by AppNodeReference.Equals against each cached entry; a null argument or an
        /// empty cache gives false.
        /// </summary>
        public bool HasRef(AppNodeReference lookforRef)
        {
            if (_refNodeIDs.Count > 0 && lookforRef != null)
            {
                foreach (AppNodeReference refNodeID in _refNodeIDs)
                {
                    if (lookforRef.Equals(refNodeID)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The cache is cleared first and then refilled with the same items that go into the
        /// returned list, so the two lists always hold the same references. Duplicates are not
        /// removed: a reference found through two routes is added twice.
        /// </summary>
        public List<AppNodeReference> GetReferences()
        {
            List<AppNodeReference> refsNodes = new List<AppNodeReference>();
            _refNodeIDs.Clear();

            if (ParameterSignature != null && ParameterSignature.Assignments != null && ParameterSignature.Assignments.Count > 0)
            {
                foreach (BaseAssignment assignment in ParameterSignature.Assignments)
                {
                    // Null entries in the assignment list are skipped rather than failing the
                    // scan.
                    if (assignment == null) continue;
                    //Ist es eine direcktfeste Reference Zuweisung?
                    if (assignment is ReferenceAssignment refAssignment && refAssignment is not null &&
                        refAssignment.Reference is not null)
                    {
                        // A direct reference with an empty NodeID is dropped, and the loop moves
                        // on without inspecting that assignment any further.
                        if (string.IsNullOrEmpty(refAssignment.Reference.NodeID)) continue;
                        refsNodes.Add(refAssignment.Reference);
                        _refNodeIDs.Add(refAssignment.Reference);
                        // Because of this continue, the AssignedValue of a direct reference
                        // assignment is never scanned by reflection.
                        continue;
                    }

                    //scan depp for a Reference Property in Type
                    if (assignment != null && assignment.AssignedValue != null)
                    {
                        // Reflection uses the runtime type of the value, so subclasses that add a
                        // Reference or ColumnLanes property are picked up.
                        Type type = assignment.AssignedValue.GetType();

                        // A value can contribute both a Reference-property hit and column-mapping
                        // hits, because the ColumnLanes check below runs regardless of this one.
                        if (type.GetProperty("Reference") != null)
                        {
                            AppNodeReference? appNodeReference = GetAppNodeRefFromProperty(type, assignment);
                            //Wurde ein Reference Objekt gefunden?
                            if (appNodeReference != null)
                            {
                                refsNodes.Add(appNodeReference);
                                _refNodeIDs.Add(appNodeReference);
                            }
                        }

                        // Check Column Mapping for Reference
                        if (type.GetProperty("ColumnLanes") != null)
                        {
                            // Only a value that is exactly a List<List<ColumnMappingSettings>> is
                            // scanned; any other type, as well as null or empty lanes, yields
                            // nothing.
                            object? colMapLanes = type.GetProperty("ColumnLanes")!.GetValue(assignment.AssignedValue, null);
                            bool flag_ref_all = false;
                            if (colMapLanes is List<List<ColumnMappingSettings>> colMapLanes1 && colMapLanes1 is not null
                                && colMapLanes1.Count > 0)
                            {
                                foreach (var colSett in colMapLanes1)
                                {
                                    if (colSett != null && colSett.Count > 0)
                                    {
                                        foreach (var cs in colSett)
                                        {
                                            // Each non-null setting in each non-empty lane is
                                            // checked for a reference filter assignment, so one
                                            // assignment can add many references.
                                            AppNodeReference? appNodeReference = GetAppNodeRefFromColMap(cs, type, assignment, ref flag_ref_all);
                                            if (appNodeReference != null)
                                            {
                                                refsNodes.Add(appNodeReference);
                                                _refNodeIDs.Add(appNodeReference);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return refsNodes;
        }

        private AppNodeReference? GetAppNodeRefFromColMap(ColumnMappingSettings colMap, Type inType, BaseAssignment assignment, ref bool flag_ref)
        {
            //Check Column Mapping: if Assignment is set as Filteration
            if (colMap != null && colMap.FilterSettings != null && colMap.FilterSettings.Assignment != null)
            {
                // Reached only when the setting, its FilterSettings and the filter's assignment
                // are all non-null; otherwise the result is null.
                AppNodeReference? appNodeReference = GetAppNodeRefFromFilterSetting(colMap, inType, assignment, ref flag_ref);
                if (appNodeReference != null)
                    return appNodeReference;
            }

            return null;
        }

        private AppNodeReference? GetAppNodeRefFromFilterSetting(ColumnMappingSettings colMap, Type inType, BaseAssignment assignment, ref bool flag_ref)
        {
            // Only a ReferenceAssignment counts here; other filter assignment kinds are ignored.
            if (colMap.FilterSettings.Assignment is ReferenceAssignment refAssignment && refAssignment is not null &&
                    refAssignment.Reference is not null && refAssignment.Reference is not null)
            {
                // As with direct references, a reference whose NodeID is empty is not reported.
                if (!string.IsNullOrEmpty(refAssignment.Reference.NodeID))
                {
                    return refAssignment.Reference;
                }
            }
            return null;
        }

        /// <summary>
        /// The caller checks that the Reference property exists before calling. A property value
        /// that is not an AppNodeReference, or that has an empty NodeID, gives null.
        /// </summary>
        private AppNodeReference? GetAppNodeRefFromProperty(Type inType, BaseAssignment? assignment)
        {
            if (inType != null)
            {
                var refProp = inType.GetProperty("Reference")!.GetValue(assignment!.AssignedValue, null);
                if (refProp is AppNodeReference appNodeReference && appNodeReference is not null)
                {
                    if (!string.IsNullOrEmpty(appNodeReference.NodeID)) return appNodeReference;
                }
            }
            return null;
        }

        //Status und Validierung Validität
        /// <summary>
        /// Getter für die Status Image Bilddatei in Abhängigkeit von der Validierung
        /// </summary>
        public Tuple<string, int> StatusImageKeyAndSize
        {
            // The frozen check comes first, so a frozen app shows the snowflake whatever its
            // validation state. Any exception from the lookup is swallowed, and the icon then
            // falls back to validation.
            get
            {
                try
                {
                    // Best-effort frozen check
                    if (Project.GetAppNode(LocalID).App.IsFrozen)
                    {
                        return new Tuple<string, int>("snowflake", 16);
                    }
                }
                catch (Exception) { /* continue with normal validation */ }

                // Validation is rerun on every read. Four codes have their own icon, and every
                // other code maps to "delete"; every result uses size 16.
                ValidationStatus validationStatus = ParameterSignature.ValidateAssignments();
                switch (validationStatus.Code)
                {
                    case ValidationCode.Valid:
                        return new Tuple<string, int>("ok", 16);
                    case ValidationCode.NotAssigned:
                        return new Tuple<string, int>("warning_danger", 16);
                    case ValidationCode.ReferencedObjectMissing:
                        return new Tuple<string, int>("link_broken", 16);
                    case ValidationCode.NotAssignedButOptional:
                        return new Tuple<string, int>("help", 16);
                    default:
                        return new Tuple<string, int>("delete", 16);
                }
            }
        }

        /// <summary>
        /// Getter, ob Parameter optional ist
        /// </summary>
        public bool IsOptional
        {
            get
            {
                // A missing signature counts as not optional instead of throwing.
                if (ParameterSignature == null) return false;
                return ParameterSignature.IsOptional;
            }
        }

        /// <summary>
        /// Getter für das IsProjectParameter Bilddatei in Abhängigkeit ob Parameter ProjectParameter ist
        /// </summary>
        public Tuple<string, int> IsProjectParameterImageKeyAndSize
        {
            get
            {
                // Without project-parameter status, the key is empty and the size is 0, not 16.
                if (Project.Is_ProjectParameter(ParameterSignature)) return new Tuple<string, int>("manually_scheduled", 16);
                return new Tuple<string, int>(string.Empty, 0);
            }
        }

        /// <summary>
        /// Returns a file reference candidate path for the specified parameter signature,
        /// or <see langword="null"/> when no file-path-like value can be detected.
        /// </summary>
        private string? GetToolTip_FileReferenceParameterSignature(FileReferenceParameterSignature fileRefSig)
        {
            // Only assignments whose value is a FileReferenceDataObject are looked at. The first
            // one that yields a path ends the search; blank ones are skipped.
            foreach (var ass in fileRefSig.Assignments)
            {
                if (ass.AssignedValue is FileReferenceDataObject)
                {
                    string? candidatePath = ((FileReferenceDataObject)ass.AssignedValue).Value?.ToString()?.Trim();

                    string? originalPath = candidatePath;
                    if (!string.IsNullOrWhiteSpace(candidatePath))
                    {
                        // ExpandEnvironmentVariables replaces %NAME% tokens with their values and
                        // leaves names that are not defined unchanged.
                        candidatePath = Environment.ExpandEnvironmentVariables(candidatePath);
                    }

                    // Return the expanded path when environment variables were expanded
                    if (!string.Equals(candidatePath, originalPath))
                    {
                        // If expansion changed the text, the expanded path is returned at once,
                        // even if it is still relative and has not been anchored to any directory.
                        return candidatePath;
                    }

                    // Only non-blank relative paths go on to anchoring. A fully qualified path
                    // with no variables produces no result here, so the loop moves on to the next
                    // assignment.
                    if (!string.IsNullOrWhiteSpace(candidatePath) && !Path.IsPathFullyQualified(candidatePath))
                    {
                        string resolvedPath = string.Empty;

                        // Without a Project, resolvedPath stays empty and this assignment gives no
                        // result.
                        if (Project != null)
                        {
                            string repositorySubDir = string.Empty;

                            if (Project.Application != null && Project.Application.SystemSettings is not null &&
                                !string.IsNullOrWhiteSpace(Project.Application.SystemSettings.RepositorySubDir))
                            {
                                // The setting is lowercased and its slashes turned to backslashes.
                                // With the trims below, "./Repo/" becomes ".\repo\", then
                                // "\repo\", then "repo\", then "repo".
                                repositorySubDir = Project.Application.SystemSettings.RepositorySubDir
                                    .Trim().ToLower().Replace('/', '\\');
                            }

                            // Normalize repository subdir
                            repositorySubDir = repositorySubDir.TrimStart('.').Trim();
                            repositorySubDir = repositorySubDir.TrimStart('\\').Trim();
                            repositorySubDir = repositorySubDir.TrimEnd('\\').Trim();

                            // A placeholder is only formed when a repository subdirectory is set.
                            // It is the setting wrapped in braces, so "X" becomes "{X}".
                            string? repositoryRootPlaceholder = null;
                            if (!string.IsNullOrWhiteSpace(repositorySubDir))
                            {
                                if (Project.Application?.SystemSettings is not null &&
                                    !string.IsNullOrWhiteSpace(Project.Application.SystemSettings.RepositoryPlaceholder))
                                {
                                    repositoryRootPlaceholder = "{" + Project.Application.SystemSettings.RepositoryPlaceholder.Trim() + "}";
                                }
                            }

                            // First, check conventional placeholder-root format: {<RepositoryPlaceholder>}\<subdir>\...
                            if (!string.IsNullOrWhiteSpace(repositoryRootPlaceholder) &&
                                candidatePath.StartsWith(repositoryRootPlaceholder, StringComparison.OrdinalIgnoreCase))
                            {
                                // With subdir "repo", the path "{X}\data\a.csv" leaves
                                // "\data\a.csv", which becomes "repo\data\a.csv" resolved against
                                // the startup path. The prefix match ignores case.
                                string remainder = candidatePath.Substring(repositoryRootPlaceholder.Length);
                                // Backslashes are turned into the platform separator before
                                // resolving, so the result suits the running OS.
                                return Path.GetFullPath((repositorySubDir + remainder)
                                    .Replace('\\', Path.DirectorySeparatorChar),
                                    Application.ApplicationStartupPath);
                            }

                            // The path is compared lowercased with normalized slashes, so
                            // "./Repo/x.csv" becomes ".\repo\x.csv" and matches the ".\repo\"
                            // prefix.
                            bool hasRepositorySubDirPrefix = !string.IsNullOrWhiteSpace(repositorySubDir) &&
                                candidatePath.Trim().ToLower().Replace('/', '\\')
                                .StartsWith(@".\" + repositorySubDir + @"\");

                            // For file names, try project working directory anchored resolution
                            if (ass?.Project != null &&
                                !string.IsNullOrWhiteSpace(ass.Project.ProjectWorkingDirectory) &&
                                Path.IsPathFullyQualified(ass.Project.ProjectWorkingDirectory))
                            {
                                // The anchor is the assignment's own Project, not the handler's,
                                // and it is used only when that working directory is fully
                                // qualified.
                                string workingDirPath = Path.GetFullPath(candidatePath,
                                    ass.Project.ProjectWorkingDirectory);

                                // For repository-subdir-prefixed paths like .\repository\<something>:
                                // if resolved from WD and it exists → WD is the correct anchor.
                                // If it doesn't exist from WD but the intent is app-root-based → fall through to app-root anchor.
                                if (!hasRepositorySubDirPrefix || File.Exists(workingDirPath) || Directory.Exists(workingDirPath))
                                {
                                    // A path without the repository prefix takes the
                                    // working-directory result without any existence check. A
                                    // prefixed path takes it only if a file or directory exists
                                    // there.
                                    resolvedPath = workingDirPath;
                                }
                            }
                            // The save-file directory is tried only when the working directory
                            // gave no result, with the same existence rule for prefixed paths.
                            if (string.IsNullOrWhiteSpace(resolvedPath) &&
                                ass?.Project != null &&
                                !string.IsNullOrWhiteSpace(ass.Project.ProjectSaveFilePath) &&
                                Path.IsPathFullyQualified(ass.Project.ProjectSaveFilePath))
                            {
                                string saveDirPath = Path.GetFullPath(candidatePath,
                                    Path.GetDirectoryName(ass.Project.ProjectSaveFilePath)!);

                                if (!hasRepositorySubDirPrefix || File.Exists(saveDirPath) || Directory.Exists(saveDirPath))
                                {
                                    resolvedPath = saveDirPath;
                                }
                            }

                            // If neither project anchor succeeded: for app-root-based paths use startup dir, else fail
                            if (string.IsNullOrWhiteSpace(resolvedPath))
                            {
                                if (hasRepositorySubDirPrefix)
                                {
                                    // A repository-prefixed path with no usable project anchor is
                                    // resolved against the application startup path.
                                    resolvedPath = Path.GetFullPath(candidatePath, Application.ApplicationStartupPath);
                                }
                                else
                                {
                                    // Relative path cannot be anchored to any project root — return issue notation instead of
                                    // silently resolving against the directory of this executing assembly.
                                    return string.Format(Application.LanguageHandler.AllText.Messages.Errors
                                        .T1_RelativePathNoProjectRoot, candidatePath);
                                }
                            }
                        }

                        // An empty resolvedPath here means no anchor applied, so the loop
                        // continues with the next assignment.
                        if (!string.IsNullOrWhiteSpace(resolvedPath))
                        {
                            return resolvedPath;
                        }
                    }

                }
            }
            // Null when no FileReference assignment produced a path.
            return null;
        }

        /// <summary>
        /// Getter für den Tooltip in Abhängigkeit des Parameter-Wertes mit . Bei Datentyp FileReference wird FileInfo als Tooltip zurückgegeben.
        /// </summary>
        public string? TooltipValue
        {
            get
            {
                try
                {
                    // An unassigned signature has no tooltip. Non-file signatures also end in null
                    // below.
                    if (!ParameterSignature.IsAssigned) return null;

                    //Kann bzw soll bei FileReference Aufs File verwiesen werden?
                    if (ParameterSignature.IsAssigned)
                    {
                        FileReferenceParameterSignature fileRefSig = (ParameterSignature as FileReferenceParameterSignature);
                        if (fileRefSig != null)
                        {
                            return GetToolTip_FileReferenceParameterSignature(fileRefSig);
                        }
                    }
                }
                catch { }
                // Exceptions thrown while resolving, for example by Path.GetFullPath on an invalid
                // path, are swallowed here and give null.
                return null;
            }
        }

        /// <summary>
        /// Getter für die Display Darstellung des Nodes in Abhängigkeit des vorliegenden Results.
        /// </summary>
        public override string? DisplayValue
        {
            get
            {
                // When the parameter is unassigned, an optional value with a default shows that
                // default, and anything else shows the localized "not assigned" text.
                if (!ParameterSignature.IsAssigned)
                {
                    // Kein Wert zugewiesen → Optionaler Wert?
                    if (ParameterSignature.IsOptional && ParameterSignature.OptionalValue != null)
                    {
                        return ParameterSignature.OptionalValue.GetValueDisplayString();
                    }
                    else
                    {
                        return Application.LanguageHandler.AllText.Messages.Informations.T_MappingValueNotAssigned;
                    }
                }

                // Wert zugewiesen → Ist Array?
                if (ParameterSignature.IsArray)
                {
                    // An array shows the localized amount label followed by the assignment count;
                    // with three assignments that is "<label>: 3".
                    return $"{Application.LanguageHandler.AllText.Labels.T_Amount}: {ParameterSignature.Assignments.Count}";
                }
                else
                {
                    // Ausnahme für TextParameterSignature mit ValueList
                    if (ParameterSignature is TextParameterSignature textParamSig && textParamSig.ValueList != null && textParamSig.ValueList.Count > 0)
                    {
                        // Only the first assignment is used, and only when it is a ValueAssignment
                        // holding a TextDataObject.
                        if (ParameterSignature.Assignments[0] is ValueAssignment valueAssignment && valueAssignment != null &&
                            valueAssignment.DataObject is TextDataObject txtDataObj && txtDataObj != null)
                        {
                            string? assignedText = txtDataObj.Value as string;
                            if (assignedText != null && !string.IsNullOrWhiteSpace(assignedText) && textParamSig.ParentApp != null)
                            {
                                // find Key: Apps may contain local/transaltion dictionaries for TextParameters 
                                // for instance if the value is required as fixed label in a report
                                // - format of key in dictionary: {ParameterName}|{TextValue}|text
                                // - format of the value: arbitrary text
                                string? valueTextDisplay = textParamSig.ParentApp.GetLocalizationDisplayValue(string.Format("{0}|{1}|text",
                                    ParameterSignature.Name.Trim().ToLower(), assignedText.Trim().ToLower()));

                                // The lookup key is the trimmed, lowercased name and value, so
                                // name " Mode " with value "Fast" gives "mode|fast|text". A blank
                                // lookup result falls back to the assignment's own display value.
                                return string.IsNullOrWhiteSpace(valueTextDisplay) ? ParameterSignature.Assignments[0].DisplayValue :
                                    valueTextDisplay;
                            }
                        }
                    }
                    
                    // Standard → Text-Wert
                    return ParameterSignature.Assignments[0].DisplayValue;
                }
            }
        }

        /// <summary>
        /// Updates graphical representation etc.
        /// </summary>
        public override void UpdateAll()
        {
            // The base update runs first, then three computed properties are re-announced so the
            // tooltip and both icons are read again.
            base.UpdateAll();

            UpdateProperty("TooltipValue");
            UpdateProperty("StatusImageKeyAndSize");
            UpdateProperty("IsProjectParameterImageKeyAndSize");
        }

        //Functions
        //=========
        public override void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false)
        {
            // There are no children to rebuild; only the Project link is restored, and
            // registerApps and assignNewLocalIDs are ignored.
            Project = project;
        }

        public void RemoveAllAssignments()
        {
            // After clearing, the status icon and display value are re-announced; the tooltip is
            // not.
            ParameterSignature.RemoveAllAssignments();

            UpdateProperty("StatusImageKeyAndSize");
            UpdateProperty("DisplayValue");
        }

        public void ToggleProjectParameter(bool activate)
        {
            // Passing false registers the parameter as a project parameter and passing true
            // removes it. Both calls pair LocalID with the signature name.
            if (activate == false) Project.AddProjectParameter(new ParameterReference(LocalID, ParameterSignature.Name));
            else Project.RemoveProjectParameter(new ParameterReference(LocalID, ParameterSignature.Name));

            UpdateProperty("IsProjectParameterImageKeyAndSize");
        }
    }
}
