using System;
using System.Collections.Generic;
using NordaRa;
using NordaRa.Attributes;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.DataObjects;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// Base parameter signature for parameters with a value list
    /// </summary>
    [Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(TextParameterSignature))]
	[System.Xml.Serialization.XmlInclude(typeof(NumberParameterSignature))]
    [System.Xml.Serialization.XmlInclude(typeof(DateParameterSignature))]
	[System.Xml.Serialization.XmlInclude(typeof(TransformationScriptParameterSignature))]
	public abstract class ValueListParameterSignature : BaseParameterSignature
    {
        /// <summary>
        /// Gets the table value list
        /// </summary>
        [System.ComponentModel.Localizable(true)]
        public List<ValueListItem> ValueList { get; set; }

        /// <summary>
        /// Gets the table value list generator function name
        /// </summary>
        public string ValueListFunctionName { get; set; }

        /// <summary>
        /// Specifies if only values from the value list can be assigned
        /// </summary>
        public bool OnlyAllowValuesFromValueList { get; set; }

        protected ValueListParameterSignature()
            : base()
        {
            // ValueList always starts non-null, so deserialization and callers can add items
            // directly.
            ValueList = new List<ValueListItem>();
        }

        /// <summary>
        /// Constructor to use when creating a parameter as part of an operator
        /// </summary>
        /// <param name="name">States the parameters name</param>
        protected ValueListParameterSignature(string name, long id)
            : base(name, id)
        {
            ValueList = new List<ValueListItem>();
        }

        /// <summary>
        /// Gets the displayed value list item display value in the current
        /// or given language, if possible.
        /// Dynamically we lookup via the parent app:
        /// key:    "name|value|Text" with name and value in lowercase
        /// </summary>
        /// <param name="itm">the value list item to search the localized version for</param>
        /// <param name="langID">the desired output language</param>
        /// <returns>The dynamically parameter and selection localized string 
        /// or null if nothing was found</returns>
        public string GetLocalizedValueListItemDisplayName(ValueListItem itm, string langID)
        {
            // The lookup key needs both the parameter name and a string item value, so without
            // them there is nothing to look up.
            if (string.IsNullOrWhiteSpace(Name)) return null;
            // Items with a non-string Value, or an empty Value or DisplayValue, are never
            // localized and return null.
            if (itm == null || !(itm.Value is string) || 
                string.IsNullOrWhiteSpace(itm.Value as string) ||
                string.IsNullOrWhiteSpace(itm.DisplayValue)) 
                return null;

            // cheap short-cuts
            if (ParentApp == null || ParentApp.LanguageHandler == null || !ParentApp.LanguageHandler.HasEntries)
            {
                return null;
            }

            // The key is lowercased and trimmed. Parameter "Mode" with value " Fast " looks up
            // "mode|fast|Text".
            return ParentApp.GetLocalizationDisplayValue(string.Format("{0}|{1}|Text", Name.Trim().ToLower(), (itm.Value as string).Trim().ToLower()));
        }
    }

    /// <summary>
    /// A selectable entry; Value is what gets assigned, DisplayValue is what a selection control
    /// shows.
    /// </summary>
    [Serializable]
    public class ValueListItem : IComparable
    {
        /// <summary>
        /// Gets or sets the items display value for displaying within a selection control
        /// </summary>
        [System.ComponentModel.Localizable(true)]
        public string DisplayValue { get; set; }

        /// <summary>
        /// Gets or sets the item value to use when assigning an item
        /// </summary>
        [System.ComponentModel.Localizable(false)]
        public object Value { get; set; }

        public ValueListItem()
        {
        }

        public ValueListItem(string displayValue, object value)
        {
            DisplayValue = displayValue;
            Value = value;
        }

        public override string ToString()
        {
            // A non-string Value prints as empty, e.g. " | Label".
            return string.Format("{0} | {1}", Value as string, DisplayValue);
        }

        #region IComparable Members

        /// <summary>
        /// Orders by DisplayValue only. A null own DisplayValue throws. Non-items, including null,
        /// sort before this item.
        /// </summary>
        public int CompareTo(object obj)
        {
            var obj2 = obj as ValueListItem;

            if (obj2 != null)
            {
                return DisplayValue.CompareTo(obj2.DisplayValue);
            }

            return 1;
        }

        #endregion
    }
}
