using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// XmlInclude lets XmlSerializer read and write the three listed subclasses wherever a
    /// BaseDataSeries is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleValueDataSeries))]
    [XmlInclude(typeof(DoubleValueDataSeries))]
    [XmlInclude(typeof(FourValueDataSeries))]
    public abstract class BaseDataSeries
    {
        public string Name { get; set; }

        /// <summary>
        /// Lets subclasses chain to a parameterless constructor, which XmlSerializer needs on each
        /// concrete type.
        /// </summary>
        protected BaseDataSeries() { }

        public BaseDataSeries(string name)
        {
            Name = name;
        }
    }
}
