using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// Only declares the column type. It cannot build a test or a summary yet, and cloning does not
    /// carry any settings over.
    /// </summary>
    [Serializable]
    public class GuidFilterSettings : BaseFilterSettings
    {
        /// <summary>
        /// Data type of a column to which this filter can be applied.
        /// </summary>
        public override Type DataType { get { return typeof(Guid); } }
        
        /// <summary>
        /// Returns a fresh instance, because this type has no state of its own.
        /// </summary>
        public override BaseFilterSettings Clone()
        {
            return new GuidFilterSettings();
        }

        public override Func<object, bool> GetFilterFunction()
        {
            throw new NotImplementedException();
        }

        public override string GetSettingsDisplayString()
        {
            throw new NotImplementedException();
        }
    }
}
