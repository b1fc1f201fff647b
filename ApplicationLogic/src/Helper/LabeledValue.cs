using System;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Helpter to provide Value-Id/name based Information - e.g. for combo-boxes etc.
    /// </summary>
    [Serializable()]
    public class LabeledValue
    {
        /// <summary>
        /// empty ctor, needed for deserialization - do not use please!
        /// </summary>
        protected LabeledValue() { }

        /// <summary>
        /// /// Creates an instance of LabeledValue
        /// </summary>
        /// <param name="label">Human-readable label</param>
        /// <param name="value">Also known as the Id or Code</param>
        public LabeledValue(String label, object value)
        {
            this.Label = label;
            this.Value = value;
        }

        /// <summary>
        /// The label that is displayed in the UI
        /// </summary>
        public string Label;

        /// <summary>
        /// The value identifer
        /// </summary>
        public object Value;

    }



}
