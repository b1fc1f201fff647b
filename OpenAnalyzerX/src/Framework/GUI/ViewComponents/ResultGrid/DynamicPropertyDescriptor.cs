using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Framework.GUI.ViewComponents
{
    /// <summary>
    /// Read-only property of a result table row: a row is a dictionary from column name to value,
    /// and the property reads the entry named like the property.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        public DynamicPropertyDescriptor(string columnName) : base(columnName, null) { }

        public override Type ComponentType => typeof(IDictionary<string, object>);
        public override bool IsReadOnly => true;
        public override Type PropertyType => typeof(object);

        public override object GetValue(object component)
        {
            // A row without this column (or no row) shows as empty.
            if (component is IDictionary<string, object> row && row.TryGetValue(Name, out object value))
            {
                return value;
            }
            return null;
        }

        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value) => throw new NotSupportedException();
        public override bool ShouldSerializeValue(object component) => false;
    }
}
