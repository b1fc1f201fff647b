/*
 * Holds a script object together with a name and a source language, as one serializable value.
 */
using System;
using ApplicationLogic.Scripting.ScriptTemplates;

namespace Framework.GUI.ViewComponents {
    /// <summary>
    /// Runtime serialization also needs the object held in Script to be serializable.
    /// </summary>
    [Serializable]
    public class ScriptCopyContainer {
        public BaseScript Script { get; set; }
        public string Name { get; set; }
        public SourceCodeLanguage Language { get; set; }
    }
}
