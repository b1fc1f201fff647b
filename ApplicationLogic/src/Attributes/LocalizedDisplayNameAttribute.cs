using System.ComponentModel;
using System.Reflection;

namespace ApplicationLogic.Attributes
{
    /// <summary>
    /// Display name for a property grid entry, read from LanguageHandler.AllText.Properties.DisplayName by key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _key;

        public LocalizedDisplayNameAttribute(string key) : base(key)
        {
            _key = key;
        }

        public override string DisplayName
        {
            get { return LocalizedText.Get(Application.LanguageHandler?.AllText?.Properties?.DisplayName, _key); }
        }
    }

    /// <summary>
    /// Description for a property grid entry, read from LanguageHandler.AllText.Properties.Description by key
    /// and formatted with the given arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _key;
        private readonly object[] _args;

        public LocalizedDescriptionAttribute(string key, params object[] args) : base(key)
        {
            _key = key;
            _args = args;
        }

        public override string Description
        {
            get
            {
                string text = LocalizedText.Get(Application.LanguageHandler?.AllText?.Properties?.Description, _key);
                if (_args != null && _args.Length > 0)
                {
                    return string.Format(text, _args);
                }
                return text;
            }
        }
    }

    internal static class LocalizedText
    {
        /// <summary>
        /// Field or property of the given text container named by key; the key itself when there is none.
        /// </summary>
        internal static string Get(object container, string key)
        {
            if (container == null || string.IsNullOrEmpty(key))
            {
                return key;
            }
            Type type = container.GetType();
            FieldInfo field = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
            if (field != null && field.GetValue(container) is string fieldText)
            {
                return fieldText;
            }
            PropertyInfo prop = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.GetValue(container) is string propText)
            {
                return propText;
            }
            return key;
        }
    }
}
