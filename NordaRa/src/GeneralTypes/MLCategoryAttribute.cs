using System;
using System.ComponentModel;

namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// Property-grid category given by its German name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MLCategoryAttribute : CategoryAttribute
    {
        public MLCategoryAttribute(string category) : base(category)
        {
        }
    }
}
