/*
 * Decides from its attributes whether a property's value takes part in localization.
 */
using System.ComponentModel;
using System.Reflection;

namespace NordaRa.Common
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// True for properties marked [Localizable(true)].
        /// </summary>
        public static bool IncludePropertyInLocalization(PropertyInfo prop)
        {
            // A missing attribute and [Localizable(false)] both give false.
            return prop.GetCustomAttribute<LocalizableAttribute>(true)?.IsLocalizable == true;
        }
    }
}
