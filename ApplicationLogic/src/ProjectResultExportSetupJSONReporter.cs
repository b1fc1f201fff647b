/*
 * Builds an indented JSON report of a list of export setups, with a generation time, a count and
 * one entry per non-null setup. Each entry is an ExpandoObject that CreateBaseExportObject fills
 * with shared fields: result reference and name, custom target, created and exported state. A
 * switch on the setup's runtime type then adds type-specific fields and derives an expected file
 * name and path. The project passed to the constructor is shared by every step, and when it is
 * null no result lookup, resolved path, layout display name or expected path is produced.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;
using System;
using System.IO;
using ApplicationLogic.Helper;

namespace ApplicationLogic
{
    /// <summary>
    /// Represents a object that calculates json report for a given file export setup list
    /// </summary>
    public class ProjectResultExportSetupJSONReporter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectResultExportSetupJSONReporter"/> class.
        /// </summary>
        public ProjectResultExportSetupJSONReporter(List<ProjectResultExportSetupBase> exportSetups, Project project)
        {
            // A null list becomes an empty one, so the report still serializes with
            // NumberOfExports 0 and an empty ExportSetups array.
            _exportSetups = exportSetups ?? new List<ProjectResultExportSetupBase>();
            _project = project;
        }
        
        /// <summary>
        /// Gets the json report based on the properties of this object
        /// </summary>
        public string GetJSONReport()
        {
            // NumberOfExports counts the whole list, including null entries that
            // ConvertToSerializableList leaves out of ExportSetups.
            var summary = new
            {
                GeneratedAt = DateTime.Now,
                NumberOfExports = _exportSetups.Count,
                ExportSetups = ConvertToSerializableList()
            };
            
            return JsonSerializer.Serialize(summary, _jsonOptions);
        }
        
        /// <summary>
        /// Converts the list of ProjectResultExportSetupBase to a serializable format
        /// </summary>
        private List<object> ConvertToSerializableList()
        {
            var serializableList = new List<object>();
            
            // Null entries are skipped here, so ConvertToSerializable never receives null from
            // this loop.
            foreach (var setup in _exportSetups)
            {
                if (setup != null)
                {
                    serializableList.Add(ConvertToSerializable(setup));
                }
            }
            
            return serializableList;
        }
        
        /// <summary>
        /// Converts a single ProjectResultExportSetupBase to a serializable object with type information
        /// </summary>
        private object ConvertToSerializable(ProjectResultExportSetupBase setup)
        {
            //try retrieve result if corresponding to a project and a result reference
            ApplicationLogic.DataObjects.Results.BaseResult correspondingResult = null;
            // A result is looked up only when both a reference and a project exist. Otherwise it
            // stays null, which later makes ResultCreated false and leaves out
            // ResolvedTargetFilePath.
            if (setup != null && setup.ResultReference != null && _project != null)
            {
                correspondingResult = setup.ResultReference.GetCorrespondingResult(_project);
            }
            
            //create base object
            dynamic baseObj = CreateBaseExportObject(setup, correspondingResult);
            
            //merge with setup type specific object
            switch (setup)
            {
                // Only the four typed branches add FileExtension and the Expected* fields. The
                // default branch returns the base object without them.
                case ProjectResultExportSetupText text:
                    return CreateTextExportObject(baseObj, text);
                case ProjectResultExportSetupChart chart:
                    return CreateChartExportObject(baseObj, chart);
                case ProjectResultExportSetupTable table:
                    return CreateTableExportObject(baseObj, table);
                case ProjectResultExportSetupFile file:
                    return CreateFileExportObject(baseObj, file);
                default:
                    return baseObj;
            }
        }
        
        /// <summary>
        /// Custom JsonConverter that serializes only the actual runtime type properties
        /// </summary>
        private class ProjectResultExportSetupConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // The report is output only, so reading JSON back through this converter throws.
                throw new NotImplementedException("Deserialization is not supported");
            }
            
            /// <summary>
            /// JsonConverter&lt;object&gt; applies to values declared as object, such as the
            /// List&lt;object&gt; items. Passing value.GetType() routes each entry to the
            /// serializer for its runtime type, so an ExpandoObject is written as a dictionary
            /// rather than coming back here.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                // Serialize using the actual runtime type of the value
                // This ensures we only get the properties of the actual type, not the base ProjectResultExportSetupBase
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }
        
        /// <summary>
        /// Runs once before the class is first used, so every reporter instance shares the same
        /// options.
        /// </summary>
        static ProjectResultExportSetupJSONReporter()
        {
            // JsonIgnoreCondition.Never writes null members such as ExportError or
            // LastModified_User as explicit nulls instead of dropping them.
            _jsonOptions = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.Never,
                Converters = { new ProjectResultExportSetupConverter() }
            };
        }
        //fields
        private readonly List<ProjectResultExportSetupBase> _exportSetups;
        private static readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// May be null. Each method that reads it checks it first.
        /// </summary>
        private Project _project;
        
        //helper methods
        private bool DoesPropertyExist(object obj, string name)
        {
            // ExpandoObject members live as dictionary keys rather than CLR properties, so
            // reflection would not find them. Other objects are checked through their public
            // properties.
            if (obj is ExpandoObject)
                return ((IDictionary<string, object>)obj).ContainsKey(name);
                
            return obj.GetType().GetProperty(name) != null;
        }
        /// <summary>
        /// The order is: custom directory, then project working directory, then the folder of the
        /// project save file, then null. Nothing is computed when a resolved path is already
        /// present, because the report then needs only that path.
        /// </summary>
        private string GetExpectedTargetFilePath(dynamic obj, string expectedFileName, ProjectResultExportSetupBase setup)
        {
            // Nothing to expect if ResolvedTargetFilePath exists or no file name is known
            if (DoesPropertyExist(obj, "ResolvedTargetFilePath") || string.IsNullOrWhiteSpace(expectedFileName) || _project == null) return null;
            // Check if CustomExportTarget_Directory exists and is not empty
            string customExportTargetDirectory = null;
            // Only a string value is accepted. Any other type leaves the directory null and falls
            // through to the project fallbacks.
            if (DoesPropertyExist(obj, "CustomExportTarget_Directory") && 
                    obj.CustomExportTarget_Directory is string){
                customExportTargetDirectory = obj.CustomExportTarget_Directory as string;
            }
            if (!string.IsNullOrWhiteSpace(customExportTargetDirectory))
            {
                customExportTargetDirectory = customExportTargetDirectory.Trim();
                customExportTargetDirectory = StringHelper.ExpandEnvironmentVariablesXPlat(customExportTargetDirectory);
                // Backslashes become the platform separator, so on Linux "out\charts" becomes
                // "out/charts".
                customExportTargetDirectory = customExportTargetDirectory.Replace('\\',Path.DirectorySeparatorChar);
                
                // Checked again because expansion may leave an empty result. An empty directory
                // falls through to the fallbacks below.
                if (!string.IsNullOrWhiteSpace(customExportTargetDirectory))
                {
                    if(Path.IsPathFullyQualified(customExportTargetDirectory))
                    {
                        return Path.Combine(customExportTargetDirectory, expectedFileName);
                    }
                    else
                    {
                        // A relative directory is passed to the setup together with the project,
                        // and the expected name is appended to the folder it returns.
                        return Path.Combine(setup.GetResolvedTargetFolderPath(_project, customExportTargetDirectory), expectedFileName);
                    }
                }
            }
            
            //fallback in project path
            if(!string.IsNullOrEmpty(_project.ProjectWorkingDirectory) && 
                Path.IsPathFullyQualified(_project.ProjectWorkingDirectory.Trim()) &&
                Directory.Exists(_project.ProjectWorkingDirectory.Trim()))
            {
                // Used only if the working directory is absolute and exists on disk at report
                // time.
                return Path.Combine(_project.ProjectWorkingDirectory.Trim(), expectedFileName);
            }
            
            //fallback to directory of project file
            if (!string.IsNullOrEmpty(_project.ProjectSaveFilePath) && 
                Path.IsPathFullyQualified(_project.ProjectSaveFilePath.Trim()) &&
                Directory.Exists(Path.GetDirectoryName(_project.ProjectSaveFilePath.Trim())))
            {
                // The save file path itself must be absolute, and its containing directory must
                // exist.
                return Path.Combine(Path.GetDirectoryName(_project.ProjectSaveFilePath.Trim()), expectedFileName);
            }
            
            return null;
        }
        /// <summary>
        /// CustomExportTarget_Name takes precedence over ResultName. FileExtension is appended with
        /// no separator, so a name " Pressure " with extension ".csv" yields "Pressure.csv".
        /// </summary>
        private string GetExpectedFileName(dynamic obj)
        {
            string resultName = null;
            string extension = null;
            
            // Check if CustomExportTarget_Name exists and is not empty
            object customExportName = DoesPropertyExist(obj, "CustomExportTarget_Name") 
                ? obj.CustomExportTarget_Name 
                : null;
            
            // A missing or non-string custom name falls back to ResultName.
            if (customExportName == null || !(customExportName is string))
            {
                // Check if ResultName exists and is not empty
                object resultNameObj = DoesPropertyExist(obj, "ResultName") 
                    ? obj.ResultName 
                    : null;
                
                if (resultNameObj != null && resultNameObj is string)
                {
                    resultName = obj.ResultName as string;
                }
            }
            else
            {
                resultName = customExportName as string;
            }
            
            // Check if FileExtension exists and is not empty
            object fileExtension = DoesPropertyExist(obj, "FileExtension") 
                ? obj.FileExtension 
                : null;
                
            if (fileExtension != null && fileExtension is string)
            {
                extension = obj.FileExtension as string;
            }
            
            // Combine ResultName and FileExtension if they are available
            if (!string.IsNullOrWhiteSpace(resultName))
            {
                resultName = resultName.Trim();
            }
            else
            {
                resultName = null;
            }
            
            if (!string.IsNullOrWhiteSpace(extension))
            {
                extension = extension.Trim();
            }
            else
            {
                extension = null;
            }
            
            // If both parts are null the interpolation gives "", which is returned as null. If
            // only the extension is set, for example ".csv", the extension alone is returned.
            string combined = $"{resultName}{extension}";
            return string.IsNullOrWhiteSpace(combined) ? null : combined.Trim();
        }
        /// <summary>
        /// Mutates and returns the same object. The name is computed first because the path builder
        /// needs it.
        /// </summary>
        private dynamic InjectExpectedFileNameAndPath (dynamic obj, ProjectResultExportSetupBase setup)
        {
            string expectedFileName = GetExpectedFileName(obj);
            if (!string.IsNullOrWhiteSpace(expectedFileName))
            {
                obj.ExpectedFileName = expectedFileName.Trim();
            }
            
            // Returns null when ExpectedFileName could not be built, so ExpectedTargetFilePath
            // never appears without a file name.
            string expectedTargetFilePath = GetExpectedTargetFilePath(obj, expectedFileName, setup);
            if (!string.IsNullOrWhiteSpace(expectedTargetFilePath))
            {
                obj.ExpectedTargetFilePath = expectedTargetFilePath.Trim();
            }
            return obj;
        }
        
        //helper methods to add values to ExpandoObjects
        private dynamic CreateTextExportObject(dynamic obj, ProjectResultExportSetupText text)
        {
            obj.Type = "Text";
            obj.FileExtension = text.GetExtension();
            
            // Zero or negative lengths and row counts are left out rather than written as 0.
            if(text.Length > 0){
                obj.Length = text.Length;
            }
            if(text.RowCount > 0){
                obj.RowCount = text.RowCount;
            }
            
            return InjectExpectedFileNameAndPath(obj, text);
        }
        private dynamic CreateChartExportObject(dynamic obj, ProjectResultExportSetupChart chart)
        {
            obj.Type = "Chart";
            obj.FileExtension = chart.GetExtension();
            // Dimensions is reported only for PNG charts, as the text form of Size.
            if(chart.Type == ProjectResultExportSetupChartType.PNG)
            {
                obj.Dimensions = chart.Size.ToString();
            }
            
            return InjectExpectedFileNameAndPath(obj, chart);
        }
        private dynamic CreateTableExportObject(dynamic obj, ProjectResultExportSetupTable table)
        {
            obj.Type = "Table";
            obj.TableType = table.Type.ToString();
            // Unlike the other builders, the extension comes from the FileExtension property
            // rather than GetExtension.
            obj.FileExtension = table.FileExtension;
            
            if(table.DimensionCols > 0){
                obj.DimensionCols = table.DimensionCols;
            }
            if(table.DimensionRows > 0){
                obj.DimensionRows = table.DimensionRows;
            }
            // Headers appear only when the list is non-empty.
            if(table.Headers != null && table.Headers.Count > 0){
                obj.Headers = table.Headers;
            }
            
            return InjectExpectedFileNameAndPath(obj, table);
        }
        private dynamic CreateFileExportObject(dynamic obj, ProjectResultExportSetupFile file)
        {
            obj.Type = "File";
            // FilePath is copied as is, so it may serialize as null.
            obj.FilePath = file.FilePath;
            obj.FileExtension = file.GetExtension();
            
            return InjectExpectedFileNameAndPath(obj, file);
        }
        
        // Create the expando object
        private dynamic CreateBaseExportObject(ProjectResultExportSetupBase setup, DataObjects.Results.BaseResult res)
        {
            // An ExpandoObject lets fields be added only when they have values, and lets the typed
            // builders extend the same object afterwards.
            dynamic exportObj = new ExpandoObject();
            exportObj.ResultReference = setup.ResultReference?.ToString();
            // ResultName precedence rises in order: ItemID, then the layout DisplayName, then the
            // result's DisplayName. Each later source overwrites the earlier one when it is
            // non-blank.
            exportObj.ResultName = setup.ResultReference?.ItemID;
            string resultRefStr = exportObj.ResultReference as string;
            if(resultRefStr != null && !string.IsNullOrWhiteSpace(resultRefStr)){
                // The layout dictionary is looked up by the trimmed, lowercased reference string,
                // so " Run1/Temp " matches only the key "run1/temp".
                resultRefStr = resultRefStr.Trim().ToLower();
                if(_project != null && _project.ProjectResultLayoutDict != null && _project.ProjectResultLayoutDict.ContainsKey(resultRefStr)
                    && _project.ProjectResultLayoutDict[resultRefStr] != null
                    && !string.IsNullOrWhiteSpace(_project.ProjectResultLayoutDict[resultRefStr].DisplayName)){
                    
                    exportObj.ResultName = _project.ProjectResultLayoutDict[resultRefStr].DisplayName.Trim();
                }
            }
            if(res!=null && !string.IsNullOrWhiteSpace(res.DisplayName)){
                exportObj.ResultName = res.DisplayName.Trim();
            }
            if (!string.IsNullOrWhiteSpace(setup.CustomExportTarget_Name))
            {
                exportObj.CustomExportTarget_Name = setup.CustomExportTarget_Name.Trim();
            }
            if (!string.IsNullOrWhiteSpace(setup.CustomExportTarget_Directory))
            {
                exportObj.CustomExportTarget_Directory = setup.CustomExportTarget_Directory.Trim();
            }
            if (!string.IsNullOrWhiteSpace(setup.Description))
            {
                exportObj.Description = setup.Description.Trim();
            }
            if (setup.CompressAfterExport)
            {
                exportObj.CompressAfterExport = true;
            }
            //resolved target path is only available if the result was created
            string targetFilePath = null;
            // Written false first so the field is always present. It is set true only when a
            // corresponding result was found.
            exportObj.ResultCreated = false;
            if(res != null && _project != null)
            {
                exportObj.ResultCreated = true;
                targetFilePath = setup.GetResolvedTargetFilePath(_project, res);
            }
            // A blank resolved path is omitted. Its presence later suppresses
            // ExpectedTargetFilePath.
            if(!string.IsNullOrWhiteSpace(targetFilePath))
            {
                exportObj.ResolvedTargetFilePath = targetFilePath;
            }
            
            // Written for every setup, even when null.
            exportObj.LastModified_TimeStamp = setup.LastModified_TimeStamp;
            exportObj.LastModified_User = setup.LastModified_User;
            
            // ResultExported depends only on FileWrittenPath being non-blank. Size and timestamp
            // are included only in that case.
            if(!string.IsNullOrWhiteSpace(setup.FileWrittenPath))
            {
                exportObj.ResultExported = true;
                exportObj.FileWrittenPath = setup.FileWrittenPath;
                exportObj.FileWritten_Size = setup.FileWritten_Size;
                exportObj.FileWritten_TimeStamp = setup.FileWritten_TimeStamp;
            }
            else
            {
                exportObj.ResultExported = false;
            }
            // Always written, so a null value appears as an explicit null.
            exportObj.ExportError = setup.ExportError;
            
            return exportObj;
        }
    }
}
