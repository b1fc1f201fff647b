using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Licensing;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Results;
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NordaRa.Attributes;
using NordaRa.Common;
using NordaRa.GeneralTypes;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// An app ("Baustein"): metadata, parameter signatures, scripts and, after a run, its
    /// properties and results. The scripts of all app kinds are compiled together with Roslyn
    /// into one assembly whose class "Script" holds the entry points (Run, PreLoad, Evaluate, ...).
    /// Properties, results and the execution state belong to the session and are not saved;
    /// frozen results come back through the project's result restore.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ImportApp))]
    [XmlInclude(typeof(ExportApp))]
    [XmlInclude(typeof(CalculationApp))]
    [XmlInclude(typeof(SwitchApp))]
    [XmlInclude(typeof(FunctionCallerApp))]
    public abstract class BaseApp
    {
        /// <summary>
        /// Key the script sources are stored with (see BaseScript.SourceCode).
        /// </summary>
        private const string SourceEncryptionKey = "<source-encryption-key>";

        public enum Status
        {
            NotExecuted,
            Processing,
            Executed,
            Aborted,
            Failed
        }

        public enum Categories
        {
            Import,
            Calculation,
            Export,
            Other
        }

        #region Identity and metadata

        [IncludeInSignature]
        public string GlobalID { get; set; }

        public string Name { get; set; }

        [IncludeInSignature]
        public int MajorVersion { get; set; } = 1;

        [IncludeInSignature]
        public int MinorVersion { get; set; }

        [XmlIgnore]
        public string VersionString
        {
            get { return MajorVersion + "." + MinorVersion; }
        }

        [XmlIgnore]
        public Version AppVersion
        {
            get { return new Version(MajorVersion, MinorVersion); }
        }

        public string VersionDescription { get; set; }

        public string MinRequiredApplicationVersion { get; set; }

        public string Description { get; set; }

        public Categories Category { get; set; }

        public List<string> Keywords { get; set; } = new List<string>();

        public byte[] EncodedSmallImage { get; set; }

        public byte[] EncodedLargeImage { get; set; }

        [XmlIgnore]
        public int ImageHeightWidth => 16;

        [XmlIgnore]
        public int LargeImageHeightWidth => 32;

        public BaseApp_OSBitmask OS_Compatibilty { get; set; } = new BaseApp_OSBitmask();

        /// <summary>
        /// Culture the app runs under (e.g. "de-DE"); empty for the execution culture.
        /// </summary>
        public string AppRuntimeCultureInfoName { get; set; }

        public string GenericUpdatePattern { get; set; }

        /// <summary>
        /// Name of the template licence key the app needs to run; empty for a free app.
        /// </summary>
        [IncludeInSignature]
        public string LicenseBinding { get; set; }

        [IncludeInSignature]
        public TemplateVendorInfo VendorInfo { get; set; }

        public string Signature { get; set; }

        /// <summary>
        /// The signature as the property view shows it (row path "SignatureDisplay").
        /// </summary>
        [XmlIgnore]
        public string SignatureDisplay
        {
            get { return Signature; }
        }

        public BaseApp_LanguageHandler LanguageHandler { get; set; } = new BaseApp_LanguageHandler();

        /// <summary>
        /// App documentation per language id.
        /// </summary>
        public SerializableDictionary<string, string> Documentation { get; set; } = new SerializableDictionary<string, string>();

        #endregion

        #region Scripts

        [IncludeInSignature]
        public List<BaseScript> Scripts { get; set; } = new List<BaseScript>();

        public List<BaseAssemblyReference> AssemblyReferences { get; set; } = new List<BaseAssemblyReference>();

        public BaseScriptComiler Compiler { get; set; }

        [XmlIgnore]
        private Assembly _compiledAssembly;

        [XmlIgnore]
        private string _compiledSources;

        #endregion

        #region Parameters, properties, results

        [IncludeInSignature]
        public List<BaseParameterSignature> ParameterSignatures { get; set; } = new List<BaseParameterSignature>();

        [XmlIgnore]
        public Dictionary<string, BaseDataObject> Properties { get; private set; } = new Dictionary<string, BaseDataObject>();

        [XmlIgnore]
        public List<BaseResult> Results { get; private set; } = new List<BaseResult>();

        [XmlIgnore]
        public Status ExecutionStatus { get; set; } = Status.NotExecuted;

        /// <summary>
        /// Runtime of the last run in seconds.
        /// </summary>
        [XmlIgnore]
        public double Runtime { get; set; }

        public int ProgressSteps { get; set; } = 1;

        public bool IsFrozen { get; set; }

        [XmlIgnore]
        public Project Project { get; set; }

        [XmlIgnore]
        public bool HasTableResults
        {
            get { return Results.Any(r => r is TableReferenceResult); }
        }

        [XmlIgnore]
        public bool HasChartResults
        {
            get { return Results.Any(r => r is ChartResult); }
        }

        /// <summary>
        /// Row count of the first table result, empty without one.
        /// </summary>
        [XmlIgnore]
        public string NumData
        {
            get
            {
                TableReferenceResult tableResult = Results.OfType<TableReferenceResult>().FirstOrDefault();
                if (tableResult == null || Project?.Database == null)
                {
                    return string.Empty;
                }
                try
                {
                    return Project.Database.GetTable(tableResult.TableName).GetRowCount().ToString("N0");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Constructing

        /// <summary>
        /// Only for loading.
        /// </summary>
        protected BaseApp()
        {
        }

        protected BaseApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
        {
            GlobalID = name + "_" + Guid.NewGuid();
            Name = name;
            EncodedLargeImage = bytesLarge;
            EncodedSmallImage = bytesSmall;
            Description = description;
            Category = category;
            VendorInfo = licenseInfo;
            Project = project;
            Compiler = language == SourceCodeLanguage.VB ? new VBScriptCompiler() : new CSScriptCompiler();
            AssemblyReferences = GetDefaultAssemblyReferences(language);
        }

        /// <summary>
        /// The assemblies every script is compiled against: the runtime facades and the program's
        /// own libraries the script API exposes.
        /// </summary>
        public static List<BaseAssemblyReference> GetDefaultAssemblyReferences(SourceCodeLanguage language)
        {
            List<BaseAssemblyReference> references = new List<BaseAssemblyReference>
            {
                new SystemAssemblyReference("System.Runtime"),
                new SystemAssemblyReference("netstandard"),
                new SystemAssemblyReference("System.Private.CoreLib"),
                new SystemAssemblyReference("System.Collections"),
                new SystemAssemblyReference("System.Linq"),
                new SystemAssemblyReference("System.Data.Common"),
                new SystemAssemblyReference("System.Text.RegularExpressions"),
                new SystemAssemblyReference("System.ComponentModel.Primitives"),
                new ProjectAssemblyReference("ApplicationLogic"),
                new ProjectAssemblyReference("Database"),
                new ProjectAssemblyReference("IO"),
                new ProjectAssemblyReference("NordaRa"),
            };
            if (language == SourceCodeLanguage.VB)
            {
                references.Add(new SystemAssemblyReference("Microsoft.VisualBasic.Core"));
                references.Add(new SystemAssemblyReference("Microsoft.VisualBasic"));
            }
            return references;
        }

        #endregion

        #region Localisation

        private static string CurrentLanguageID
        {
            get { return Application.LanguageHandler?.LoadedLanguage ?? string.Empty; }
        }

        [XmlIgnore]
        public string LocalizedDisplayName
        {
            get { return GetLocalizedAppDisplayName(true); }
        }

        [XmlIgnore]
        public string CurrentDisplayName
        {
            get { return LocalizedDisplayName; }
        }

        [XmlIgnore]
        public string LocalizedDescription
        {
            get
            {
                string text = GetLocalizationDisplayValue("{appmeta|desc}");
                return string.IsNullOrWhiteSpace(text) ? Description : text;
            }
        }

        /// <summary>
        /// Language ids with content, comma separated.
        /// </summary>
        [XmlIgnore]
        public string LocalizationLanguageIDs
        {
            get
            {
                if (LanguageHandler == null || !LanguageHandler.HasLanguages)
                {
                    return string.Empty;
                }
                return string.Join(", ", LanguageHandler.GetLanguageIDsWithContent().OrderBy(x => x));
            }
        }

        /// <summary>
        /// The app name in the current language (with useFallback also the development language),
        /// else the name.
        /// </summary>
        public string GetLocalizedAppDisplayName(bool useFallback)
        {
            string text = LanguageHandler?.GetDisplayValue("{appmeta|name}", CurrentLanguageID, useFallback);
            return string.IsNullOrWhiteSpace(text) ? Name : text;
        }

        public List<string> GetLocalizedAppKeywords()
        {
            string text = GetLocalizationDisplayValue("{appmeta|keywords}");
            if (string.IsNullOrWhiteSpace(text))
            {
                return Keywords == null ? new List<string>() : Keywords.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).ToList();
            }
            return text.Split(new[] { ';', ',', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public string GetLocalizationDisplayValue(string itemID)
        {
            return LanguageHandler?.GetDisplayValue(itemID, CurrentLanguageID);
        }

        public string GetLocalizationMessageDisplayValue(string msgKey)
        {
            return LanguageHandler?.GetMessageDisplayValue(msgKey, CurrentLanguageID);
        }

        /// <summary>
        /// The documentation in the given language, else the development language's, else null.
        /// </summary>
        public string GetDocumentation(string language)
        {
            if (Documentation == null || Documentation.Count == 0)
            {
                return null;
            }
            string lang = (language ?? string.Empty).Trim().ToLower();
            foreach (string key in new[] { lang, "dev" })
            {
                string match = Documentation.Keys.FirstOrDefault(k => string.Equals(k?.Trim(), key, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return Documentation[match];
                }
            }
            return null;
        }

        #endregion

        #region Parameters and properties

        public BaseParameterSignature GetParameterSignature(string name)
        {
            return ParameterSignatures.FirstOrDefault(p => string.Equals(p.Name, name));
        }

        public bool ParameterSignatureExists(string name)
        {
            return GetParameterSignature(name) != null;
        }

        public BaseDataObject GetProperty(string name)
        {
            if (name != null && Properties.TryGetValue(name, out BaseDataObject value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Stores the data object as property and as result of the app (both under the name).
        /// A table result gets the given layout, or an empty one.
        /// </summary>
        public BaseResult CreateResult(string name, BaseDataObject dataObject, TableLayoutDataObject layout)
        {
            BaseResult result;
            if (dataObject is TableReferenceDataObject tableDataObject)
            {
                result = new TableReferenceResult(name, tableDataObject, layout ?? new TableLayoutDataObject(), Project, null);
            }
            else
            {
                result = dataObject.ToResult(name, Project);
            }

            Properties[name] = dataObject;
            Results.RemoveAll(r => string.Equals(r.Name, name));
            Results.Add(result);
            return result;
        }

        public void ClearProperties()
        {
            Properties.Clear();
        }

        public void ClearResults()
        {
            Results.Clear();
            ExecutionStatus = Status.NotExecuted;
        }

        public void FreezeApp()
        {
            IsFrozen = true;
        }

        public void UnFreezeApp()
        {
            IsFrozen = false;
        }

        #endregion

        #region Run

        /// <summary>
        /// Runs the app. An app bound to a template licence runs only with a valid licence
        /// (T1_ExecuteNotLicensed). Any failure sets Failed and adds an error result; on success
        /// the status goes back to NotExecuted, the calling task sets Executed.
        /// </summary>
        public void Run(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            if (IsFrozen)
            {
                return;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(LicenseBinding))
                {
                    TemplateLicenseHandler licenses = Project?.Application?.TemplateLicenses;
                    if (licenses == null || !licenses.HasExecuteRights(this))
                    {
                        throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, LocalizedDisplayName), 100);
                    }
                }

                ExecutionStatus = Status.Processing;
                Execute(nodeHandler, task);
                ExecutionStatus = Status.NotExecuted;
            }
            catch (Exception exception)
            {
                Application.ApplicationLogger.Error(exception, $"App '{Name}' ({GlobalID}) failed");
                ExecutionStatus = Status.Failed;
                CreateResult(Application.LanguageHandler.AllText.Labels.T_Error, new ExceptionDataObject(exception), null);
                // the running task reports the failure (ProjectExecutor reads HasFailed)
                task?.SetFailed();
            }
        }

        /// <summary>
        /// Compiles the scripts and checks the entry points without running them; failures are
        /// thrown to the caller.
        /// </summary>
        public void RunTest(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            Test(nodeHandler, task);
        }

        public abstract void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task);

        public abstract void Test(AppNodeHandler nodeHandler, BaseCancelableTask task);

        public abstract FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix);

        /// <summary>
        /// Compiles the app's scripts (once per source state) with the app's compiler.
        /// </summary>
        protected Assembly CompileAssembly()
        {
            string sources = string.Join("\u0001", Scripts.Select(s => s.EncrypredSourceCode));
            if (_compiledAssembly != null && string.Equals(sources, _compiledSources))
            {
                return _compiledAssembly;
            }

            BaseScriptComiler compiler = Compiler ?? (Scripts.Count > 0 && Scripts[0].Language == SourceCodeLanguage.VB ? new VBScriptCompiler() : new CSScriptCompiler());
            _compiledAssembly = compiler.Compile(this);
            _compiledSources = sources;
            return _compiledAssembly;
        }

        private MethodInfo GetScriptMethod(Assembly assembly, string className, string method, out Type type)
        {
            type = assembly.GetType(className);
            if (type == null)
            {
                type = assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Name, className, StringComparison.OrdinalIgnoreCase));
            }
            if (type == null)
            {
                throw new OAException($"{Name}: class '{className}' not found in the app's scripts.", 10);
            }

            MethodInfo methodInfo = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => string.Equals(m.Name, method, StringComparison.OrdinalIgnoreCase));
            if (methodInfo == null)
            {
                throw new OAException($"{Name}: method '{className}.{method}' not found in the app's scripts.", 10);
            }
            return methodInfo;
        }

        private static object Invoke(MethodInfo methodInfo, object instance, object[] args)
        {
            try
            {
                return methodInfo.Invoke(instance, args);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Compiles the scripts, creates the script class and calls the method with the data
        /// provider; returns what the method returns.
        /// </summary>
        protected object Execute(string className, string method, BaseDataProvider dataProvider)
        {
            Assembly assembly = CompileAssembly();
            MethodInfo methodInfo = GetScriptMethod(assembly, className, method, out Type type);
            object instance = Activator.CreateInstance(type);
            return Invoke(methodInfo, instance, new object[] { dataProvider });
        }

        /// <summary>
        /// Compiles the scripts and checks that the entry point exists and takes the data provider.
        /// </summary>
        protected void TestCompileAssembly(string className, string method, BaseDataProvider dataProvider)
        {
            Assembly assembly = CompileAssembly();
            MethodInfo methodInfo = GetScriptMethod(assembly, className, method, out Type type);
            ParameterInfo[] parameters = methodInfo.GetParameters();
            if (parameters.Length != 1 || (dataProvider != null && !parameters[0].ParameterType.IsInstanceOfType(dataProvider)))
            {
                throw new OAException($"{Name}: method '{className}.{method}' must take one parameter of type {dataProvider?.GetType().Name}.", 10);
            }
        }

        /// <summary>
        /// Calls a drilldown function of the script class: (dataProvider, params...) or
        /// (dataProvider, List&lt;object&gt;). A returned data object becomes a result named with the
        /// table prefix and the function name.
        /// </summary>
        protected FunctionCallResult CallDrilldownFunction(BaseDataProvider dataProvider, string functionName, List<object> functionParams, string tablePrefix)
        {
            Assembly assembly = CompileAssembly();
            MethodInfo methodInfo = GetScriptMethod(assembly, "Script", functionName, out Type type);
            object instance = Activator.CreateInstance(type);
            functionParams ??= new List<object>();

            ParameterInfo[] parameters = methodInfo.GetParameters();
            object[] args;
            if (parameters.Length == 2 && parameters[1].ParameterType.IsAssignableFrom(typeof(List<object>)))
            {
                args = new object[] { dataProvider, functionParams };
            }
            else
            {
                args = new object[] { dataProvider }.Concat(functionParams).ToArray();
            }

            object value = Invoke(methodInfo, instance, args);

            BaseResult result = value as BaseResult;
            if (result == null && value is BaseDataObject dataObject)
            {
                result = dataObject.ToResult(string.IsNullOrEmpty(tablePrefix) ? functionName : tablePrefix + "_" + functionName, Project, functionName);
            }
            return new FunctionCallResult(result, dataProvider?.NodeHandler?.LocalID, functionName, functionParams);
        }

        /// <summary>
        /// Calls a display function of the script class with the data provider; the view shows what
        /// it returns.
        /// </summary>
        public object CallDisplayResultFunction(BaseDataProvider dataProvider, string functionName)
        {
            return Execute("Script", functionName, dataProvider);
        }

        #endregion

        #region Code search

        /// <summary>
        /// Plain text search in the app's scripts: script name (with extension) → line number
        /// (1-based) → line.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, string pattern, bool isCaseSensitive)
        {
            StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return SearchScripts(line => !string.IsNullOrEmpty(pattern) && line.Contains(pattern, comparison));
        }

        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, Regex rxSearch)
        {
            return SearchScripts(line => rxSearch != null && rxSearch.IsMatch(line));
        }

        /// <summary>
        /// The scripts of the app as (name, source) pairs, read the same way as the code search does.
        /// </summary>
        public List<(string Name, string Source)> GetScriptSources()
        {
            return Scripts.Where(script => script != null)
                .Select(script => (script.Name ?? string.Empty, StringFunctions.DecryptString(script.EncrypredSourceCode, SourceEncryptionKey) ?? string.Empty))
                .ToList();
        }

        private SortedDictionary<string, SortedDictionary<int, string>> SearchScripts(Func<string, bool> isMatch)
        {
            SortedDictionary<string, SortedDictionary<int, string>> matches = new SortedDictionary<string, SortedDictionary<int, string>>();
            foreach (BaseScript script in Scripts)
            {
                string source = StringFunctions.DecryptString(script.EncrypredSourceCode, SourceEncryptionKey) ?? string.Empty;
                string[] lines = source.Replace("\r\n", "\n").Split('\n');
                SortedDictionary<int, string> lineMatches = new SortedDictionary<int, string>();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (isMatch(lines[i]))
                    {
                        lineMatches[i + 1] = lines[i].Trim();
                    }
                }
                if (lineMatches.Count > 0)
                {
                    string key = string.IsNullOrWhiteSpace(script.NameExt) ? (script.Name ?? string.Empty) : script.NameExt;
                    matches[key] = lineMatches;
                }
            }
            return matches;
        }

        #endregion

        #region Layouts

        private IEnumerable<TableReferenceResult> LayoutedTableResults
        {
            get { return Results.OfType<TableReferenceResult>().Where(r => r.Layout != null); }
        }

        public ColumnLayoutDataObject GetColumnLayout(string colName)
        {
            return LayoutedTableResults.Select(r => r.Layout.GetColumnLayout(colName)).FirstOrDefault(l => l != null);
        }

        public int GetColumnPosition(string colName)
        {
            foreach (TableReferenceResult result in LayoutedTableResults)
            {
                int position = result.Layout.GetColumnPosition(colName);
                if (position != -1)
                {
                    return position;
                }
            }
            return -1;
        }

        public double GetColumnWidth(string colName)
        {
            foreach (TableReferenceResult result in LayoutedTableResults)
            {
                double width = result.Layout.GetColumnWidth(colName);
                if (!double.IsNaN(width))
                {
                    return width;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// The layout of the first table result (with the given name, if any) whose table shares
        /// at least one column (name and type) with the given columns.
        /// </summary>
        public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<BaseColumn> columns, string lookforTabRefName = null)
        {
            if (columns == null || Project?.Database == null)
            {
                return null;
            }

            foreach (TableReferenceResult result in LayoutedTableResults)
            {
                if (!string.IsNullOrWhiteSpace(lookforTabRefName) && !string.Equals(result.Name, lookforTabRefName))
                {
                    continue;
                }
                if (!Project.Database.TableExists(result.TableName))
                {
                    continue;
                }

                List<BaseColumn> parentColumns = Project.Database.GetTable(result.TableName).GetAllColumns();
                bool compatible = columns.Any(c => parentColumns.Any(p => string.Equals(p.GetName(), c.GetName()) && p.GetDataType() == c.GetDataType()));
                if (compatible)
                {
                    TableLayoutInheritanceWrapper wrapper = new TableLayoutInheritanceWrapper
                    {
                        TableLayout = result.Layout,
                        TableReference = result,
                        ParentTableColumnsList = parentColumns
                    };
                    wrapper.ParentTableReferencesSet.Add(result);
                    return wrapper;
                }
            }
            return null;
        }

        #endregion

        #region Signature

        /// <summary>
        /// The text the signature covers: the members marked [IncludeInSignature] (GlobalID, version, licence binding,
        /// vendor, script sources, parameter signatures), one "path=value" line each, invariant culture. Inside a
        /// member, a type with marked members gives those only, any other type its saved (public read/write, not
        /// XmlIgnore) properties without [ExcludeFromSignature]; so the text is the same after a template is loaded.
        /// </summary>
        public string GetSignatureData()
        {
            var data = new System.Text.StringBuilder();
            AppendSignatureData(data, GetType().Name, this, 0);
            return data.ToString();
        }

        private static void AppendSignatureData(System.Text.StringBuilder data, string path, object value, int depth)
        {
            if (value == null || value is string || value is Type || value.GetType().IsPrimitive || value is Enum
                || value is Guid || value is decimal || value is DateTime || value is byte[] || depth > 16)
            {
                string text = value switch
                {
                    null => string.Empty,
                    Type type => type.FullName,
                    DateTime date => date.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                    byte[] bytes => Convert.ToBase64String(bytes),
                    _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
                };
                data.Append(path).Append('=').Append(text).Append('\n');
                return;
            }

            if (value is System.Collections.IEnumerable items)
            {
                int index = 0;
                foreach (object item in items)
                {
                    AppendSignatureData(data, path + "[" + index++ + "]", item, depth + 1);
                }
                return;
            }

            Type valueType = value.GetType();
            PropertyInfo[] properties = valueType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .ToArray();
            PropertyInfo[] marked = properties.Where(p => p.IsDefined(typeof(IncludeInSignatureAttribute), true)).ToArray();
            data.Append(path).Append(':').Append(valueType.FullName).Append('\n');
            foreach (PropertyInfo property in marked.Length > 0 ? marked : properties.Where(IsSavedUnexcludedProperty))
            {
                AppendSignatureData(data, path + "." + property.Name, property.GetValue(value), depth + 1);
            }
        }

        private static bool IsSavedUnexcludedProperty(PropertyInfo property)
        {
            return property.GetGetMethod() != null && property.GetSetMethod() != null
                && !property.IsDefined(typeof(XmlIgnoreAttribute), true)
                && !property.IsDefined(typeof(ExcludeFromSignatureAttribute), true);
        }

        /// <summary>
        /// Signs the app with the developer's loaded vendor key file (its private key; dorlaVik.VendorKey.CreateSignature,
        /// which throws for a key without one). An app without vendor becomes the key's vendor's app first, so the
        /// signature can be checked with that vendor's key (EnsureValidSignature).
        /// </summary>
        public void Sign(dorlaVik.VendorKey vendorKey)
        {
            ArgumentNullException.ThrowIfNull(vendorKey);
            if (VendorInfo == null || VendorInfo.VendorGuid == Guid.Empty)
            {
                VendorInfo = new TemplateVendorInfo(vendorKey.Guid, vendorKey.Owner?.Company);
            }
            Signature = vendorKey.CreateSignature(GetSignatureData());
        }

        /// <summary>
        /// Throws (T_WrongAppSignature) when the app belongs to a vendor whose key is known (a vendor certificate, or
        /// the developer's own vendor key) and its signature does not verify with that key over GetSignatureData.
        /// Apps without or of an unknown vendor are custom apps (see the custom app search) and have no key to check.
        /// </summary>
        public void EnsureValidSignature(Project project)
        {
            Guid vendor = VendorInfo?.VendorGuid ?? Guid.Empty;
            TemplateLicenseHandler licenses = project?.Application?.TemplateLicenses;
            if (vendor == Guid.Empty || licenses == null)
            {
                return;
            }
            if (!licenses.VendorCertificates.TryGetValue(vendor, out dorlaVik.VendorKey key) && licenses.VendorKeyContainer?.Guid == vendor)
            {
                key = licenses.VendorKeyContainer;
            }
            if (key != null && (string.IsNullOrWhiteSpace(Signature) || !key.VerifySignature(GetSignatureData(), Signature)))
            {
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_WrongAppSignature);
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Deep copy through XML for the given project; withAssignments keeps the parameter
        /// assignments.
        /// </summary>
        public BaseApp Clone(bool withAssignments, Project project)
        {
            string xml = XMLFunctions.ObjectToString(this, typeof(BaseApp), Application.EXTRA_TYPES);
            BaseApp clone = XMLFunctions.StringToObject(xml, typeof(BaseApp), Application.EXTRA_TYPES) as BaseApp;
            if (!withAssignments)
            {
                foreach (BaseParameterSignature parameterSignature in clone.ParameterSignatures)
                {
                    parameterSignature.RemoveAllAssignments();
                }
            }
            clone.RebuildAfterLoad(project);
            return clone;
        }

        /// <summary>
        /// Sets the project again after loading (it is not saved) and links the parameter
        /// signatures, assignments and results to it.
        /// </summary>
        public void RebuildAfterLoad(Project project)
        {
            Project = project;
            Properties ??= new Dictionary<string, BaseDataObject>();
            Results ??= new List<BaseResult>();
            ParameterSignatures ??= new List<BaseParameterSignature>();
            Scripts ??= new List<BaseScript>();
            AssemblyReferences ??= new List<BaseAssemblyReference>();

            foreach (BaseParameterSignature parameterSignature in ParameterSignatures)
            {
                parameterSignature.SetParentApp(this);
                if (parameterSignature.Assignments == null)
                {
                    continue;
                }
                foreach (var assignment in parameterSignature.Assignments)
                {
                    assignment?.RebuildAfterLoad(project);
                }
            }

            foreach (BaseDataObject dataObject in Properties.Values)
            {
                dataObject?.RebuildAfterLoad(project);
            }

            foreach (BaseResult result in Results)
            {
                result.RebuildAfterLoad(project);
            }
        }

        /// <summary>
        /// Hands the assignments of the old app on to the parameters of the same name and kind of
        /// the new app (used when an app node is replaced by a newer template).
        /// </summary>
        public static void TransferAssignments(BaseApp oldApp, BaseApp newApp)
        {
            if (oldApp == null || newApp == null)
            {
                return;
            }

            foreach (BaseParameterSignature newSignature in newApp.ParameterSignatures)
            {
                BaseParameterSignature oldSignature = oldApp.GetParameterSignature(newSignature.Name);
                if (oldSignature == null || oldSignature.GetType() != newSignature.GetType() || oldSignature.Assignments == null)
                {
                    continue;
                }

                newSignature.RemoveAllAssignments();
                foreach (var assignment in oldSignature.Assignments)
                {
                    var clone = assignment.Clone();
                    clone.Project = newApp.Project ?? oldApp.Project;
                    newSignature.ImportAssignment(clone, oldApp);
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return LocalizedDisplayName;
        }
    }
}
