using System;

namespace ApplicationLogic.Tree
{
    public enum NoteCategory
    {
        Info = 0,
        Warning = 1
    }

    /// <summary>
    /// A user note attached to a node; saved with the project.
    /// </summary>
    [Serializable]
    public class Note
    {
        public string Text { get; set; } = string.Empty;
        public NoteCategory Category { get; set; } = NoteCategory.Info;

        public Note()
        {
        }

        public Note(string text, NoteCategory category)
        {
            Text = text;
            Category = category;
        }
    }
}
