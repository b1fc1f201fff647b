using System;
using System.Collections.Generic;

namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// A list wrapped in a class, so XmlSerializer can carry it as an extra type.
    /// </summary>
    [Serializable]
    public class ListContainer<T>
    {
        public List<T> Items = new List<T>();
    }
}
