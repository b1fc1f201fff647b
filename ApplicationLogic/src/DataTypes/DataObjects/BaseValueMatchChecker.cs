using System;

namespace ApplicationLogic.DataTypes.DataObjects
{
	/// <summary>
	/// The base class for all implementations that are capable of checking a value
	/// for matching candidates.
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(FreeTextFilterSettings))]
	public abstract class BaseValueMatchChecker
    {
        /// <summary>
        /// Implementations decide what counts as a match; IDString identifies the checker instance.
        /// </summary>
        public abstract bool IsMatch(object  value );
        public abstract string IDString { get; }
    }
}
