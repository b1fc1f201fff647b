/*
 * Holds a chart's data series, keyed by name, together with a reference to the table the chart
 * draws from, and turns them into a chart result. Series are added, replaced or cleared through
 * the dictionary methods. The table name and the set of used column names are worked out on demand
 * from the reference and the series. The public constructors set Project and RebuildAfterLoad sets
 * it again after loading; resolving and validating the reference both go through it, so it must be
 * set before TableName or IsValid are used.
 */
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using NordaRa.GeneralTypes;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class ChartDataObject : PropertyReferenceDataObject
    {
        #region ignored properties

        // Only calculated properties go here

        public string TableName
        {
            // Resolves the reference against the object's own Project on every read, so it is null
            // when no reference is set or when the reference resolves to something other than a
            // table reference.
            get { return GetTableName(Project); }
        }

        #endregion ignored properties

        #region properties

        /// <summary>
        /// Current main chart data series list, new series need to be registered here!!
        /// </summary>
        public SerializableDictionary<string, BaseDataSeries> DataSeries { get; set; }

        public override string ImageKey
        {
            get { return "charts_color"; }
        }

        /// <summary>
        /// Flag if the xAxisColumn has data type that can be seen as numeric or not.
        /// Numeric ones could be char, int16, int32, int64, single, double, decimal, datetime, etc. Everything that
        /// IChartConvertable does not implement in any way
        /// </summary>
        public bool XAxisIsNumeric { get; set; }

        #endregion properties

        /// <summary>
        /// Serializer constructor.
        /// </summary>
        protected ChartDataObject()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChartDataObject(Project project)
        {
            // The protected serializer constructor does not create the dictionary, so an instance
            // built that way has DataSeries null until it is assigned; the add, get and clear
            // methods do not check for that.
            Project = project;
            DataSeries = new SerializableDictionary<string, BaseDataSeries>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChartDataObject(Project project, PropertyReference reference) : this(project)
        {
            // Chained through this(project), so Project and DataSeries already exist when the
            // reference is stored.
            Reference = reference;
        }

        /// <summary>
        /// Returns the series based on the provided key
        /// </summary>
        /// <returns></returns>
        public BaseDataSeries GetDataSeries(string seriesName)
        {
            // A name that is not registered yields null instead of an exception, so callers must
            // check the returned series.
            if (DataSeries.ContainsKey(seriesName))
            {
                return DataSeries[seriesName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a data series to the current list
        /// </summary>
        /// <param name="name">Name of the data series, used as key to find the series</param>
        /// <param name="series">Series to add</param>
        public void AddDataSeries(string name, BaseDataSeries series)
        {
            // Adding under an existing name replaces the stored series, so names stay unique and
            // the last call wins; adding "A" twice leaves one entry holding the second series.
            if (DataSeries.ContainsKey(name))
            {
                DataSeries[name] = series;
            }
            else
            {
                DataSeries.Add(name, series);
            }
        }

        /// <summary>
        /// Clears the list of contained data series
        /// </summary>
        public void ClearDataSeries()
        {
            DataSeries.Clear();
        }

        public override string GetValueDisplayString()
        {
            // A non-blank DisplayValue overrides the generated text; otherwise the text is the
            // localized plural label followed by the series count, so three series give the label,
            // ": " and 3.
            if (!string.IsNullOrWhiteSpace(DisplayValue))
            {
                return DisplayValue;
            }
            return Application.LanguageHandler.AllText.Labels.T_DataSeriesPlural + ": " + DataSeries.Count;
        }

        public override ValidationStatus IsValid()
        {
            // The checks run in order: a missing dictionary is reported first, then a missing
            // reference, and only with both present is the reference's own validation result
            // returned. An empty dictionary still passes this step.
            if (DataSeries == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataObjectInvalidValue, ""));
            }
            else
            if(Reference == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, Application.LanguageHandler.AllText.Messages.Errors.T_ParamCheck_NoReference);
            }
            return Reference.Validate(Project);
        }

        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            // No layout is passed here; the internal overload below is the one that hands a chart
            // layout to the result.
            return new ChartResult(resultID, this, null, project, functionName);
        }

        internal ChartResult ToResult(string resultID, Project project, ChartLayoutDataObject chartLayout, string functionName)
        {
            return new ChartResult(resultID, this, chartLayout, project, functionName);
        }

        public override void RebuildAfterLoad(Project project)
        {
            // Only the runtime project is restored after loading; the stored series are kept as
            // they are.
            Project = project;
        }

        public string GetTableName(Project project)
        {
            // The null-conditional call gives null for a missing reference, and the type pattern
            // fails for any resolved object that is not a table reference, so both cases end in
            // null.
            if (Reference?.Resolve(project) is TableReferenceDataObject refObj)
            {
                return refObj.TableName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Collects the value and label column names of single, double and four value series; a
        /// series of any other type adds nothing. Blank names are skipped and the set drops
        /// duplicates, so two series both labelled by "Date" yield "Date" once. A null or empty
        /// dictionary returns an empty set.
        /// </summary>
        public HashSet<string> GetColumnNames()
        {
            HashSet<string> colNames = new HashSet<string>();
            if (DataSeries != null && DataSeries.Count > 0)
            {
                foreach (BaseDataSeries dSeries in DataSeries.Values)
                {
                    if (dSeries is SingleValueColumnDataSeries sDataSeries)
                    {
                        if (!string.IsNullOrWhiteSpace(sDataSeries.ValueColumnName))
                        {
                            colNames.Add(sDataSeries.ValueColumnName);
                        }
                        // Label columns are optional, so a null list is skipped rather than
                        // iterated.
                        if (sDataSeries.LabelColumnNames != null)
                        {
                            foreach (string labelColumn in sDataSeries.LabelColumnNames)
                            {
                                if (!string.IsNullOrWhiteSpace(labelColumn))
                                {
                                    colNames.Add(labelColumn);
                                }
                            }
                        }
                    }
                    else if (dSeries is DoubleValueColumnDataSeries dDataSeries)
                    {
                        if (!string.IsNullOrWhiteSpace(dDataSeries.ValueColumnName1))
                        {
                            colNames.Add(dDataSeries.ValueColumnName1);
                        }
                        if (!string.IsNullOrWhiteSpace(dDataSeries.ValueColumnName2))
                        {
                            colNames.Add(dDataSeries.ValueColumnName2);
                        }
                        if (dDataSeries.LabelColumnNames != null)
                        {
                            foreach (string labelColumn in dDataSeries.LabelColumnNames)
                            {
                                if (!string.IsNullOrWhiteSpace(labelColumn))
                                {
                                    colNames.Add(labelColumn);
                                }
                            }
                        }
                    }
                    else if (dSeries is FourValueColumnDataSeries fDataSeries)
                    {
                        if (!string.IsNullOrWhiteSpace(fDataSeries.ValueColumnName1))
                        {
                            colNames.Add(fDataSeries.ValueColumnName1);
                        }
                        if (!string.IsNullOrWhiteSpace(fDataSeries.ValueColumnName2))
                        {
                            colNames.Add(fDataSeries.ValueColumnName2);
                        }
                        if (!string.IsNullOrWhiteSpace(fDataSeries.ValueColumnName3))
                        {
                            colNames.Add(fDataSeries.ValueColumnName3);
                        }
                        if (!string.IsNullOrWhiteSpace(fDataSeries.ValueColumnName4))
                        {
                            colNames.Add(fDataSeries.ValueColumnName4);
                        }
                        if (fDataSeries.LabelColumnNames != null)
                        {
                            foreach (string labelColumn in fDataSeries.LabelColumnNames)
                            {
                                if (!string.IsNullOrWhiteSpace(labelColumn))
                                {
                                    colNames.Add(labelColumn);
                                }
                            }
                        }
                    }
                }
            }
            return colNames;
        }
    }
}
