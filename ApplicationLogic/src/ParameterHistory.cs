using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Logging = NordaRa.Logging;
using Application = ApplicationLogic.Application;

namespace ApplicationLogic
{
    /// <summary>
    /// XmlInclude lets the column mapping subclass be serialized through the base type in the
    /// dictionary.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ColumnMappingParameterHistory))]
    public class ParameterHistory
    {
        /// <summary>
        /// A list of values, both display value and value of the assignments of a parameter signature
        /// </summary>
        public List<ValueListItem> _History { get; set; }

        protected ParameterHistory()
        {
        }

        /// <summary>
        /// Constructor with given Parameter Signature
        /// </summary>
        /// <param name="parameterSignature">Global Parameter Signature</param>
        public ParameterHistory(BaseParameterSignature parameterSignature)
        {
            _History = new List<ValueListItem>();

            foreach (BaseAssignment assignment in parameterSignature.Assignments)
            {
                // Only value assignments are recorded; AssignedValue is assumed to be a
                // BaseDataObject here.
                if (assignment is ApplicationLogic.Assignments.ValueAssignment)
                {
                    var valueDataObject = assignment.AssignedValue as BaseDataObject;
                    AppendHistory(valueDataObject.Value, valueDataObject.DisplayValue);
                }
            }
        }
        
        /// <summary>
        /// Clears ParameterHistory
        /// </summary>
        public void ClearHistory()
        {
            _History.Clear();
        }

        /// <summary>
        /// Adds a given value and displayName to the history
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="displayValue">DisplayValue</param>
        public void AppendHistory(object value, string displayValue)
        {
            _History.Add(new ValueListItem(displayValue, value));
        }

        /// <summary>
        /// Unlike AppendHistory, this leaves exactly one entry.
        /// </summary>
        public void OverrideHistory(object value, string displayValue)
        {
            _History.Clear();
            _History.Add(new ValueListItem(displayValue, value));
        }

        /// <summary>
        /// Applies the history to a given parameter signature
        /// </summary>
        /// <param name="parameter">The parameter signature to be applied</param>
        public virtual void ApplyHistory(BaseParameterSignature parameter, Project project)
        {
            Logging.TraceEnterMethods();

            // Each entry is assigned in list order; a null result from AssignValue means no
            // display value is set.
            foreach (ValueListItem item in _History)
            {
                var valueDataObject = parameter.AssignValue(item.Value);
                if (valueDataObject != null)
                {
                    valueDataObject.DisplayValue = item.DisplayValue;
                }
            }

            Logging.TraceLeaveMethods();
        }
    }
}
