using System.ComponentModel;

namespace ApplicationLogic.Helper
{
    public enum NoteCategory
    {
        /// <summary>
        /// The description holds a resource key such as "T_Info", not display text, so renaming it
        /// changes what gets looked up.
        /// </summary>
        [Description("T_Info")]
        Info = 0,
        [Description("T_Warning")]
        Warning = 1,
    };

    /// <summary>
    /// These are the possible values that can be transported to DeepL through the "tag_handling" property of a translation request, which are the same as defined by the DeepL API (https://www.deepl.com/en/docs-api, loaded 25.08.2025)
    /// </summary>
    public enum DeepLTagHandling
    {
        /// <summary>
        /// Member names are lowercase to match the API values exactly, so the name itself can be
        /// sent.
        /// </summary>
        none = 0,
        html = 1,
        xml = 2
    }
}
