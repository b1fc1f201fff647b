/*
 * Gathers OCR words into a two-level sorted map, rows by YRow and then words by the left x of
 * their bounding box, so GetWords yields texts in ascending row key and left-to-right order.
 */
using System.Collections.Generic;
using System.Linq;

namespace GUIToolbox.Helper.OCR
{
    public class OCRCell
    {
        private SortedDictionary<int, SortedDictionary<int, OCRWord>> _words = new SortedDictionary<int, SortedDictionary<int, OCRWord>>();

        public OCRCell()
        {

        }

        public void AddWord(OCRWord word)
        {
            if(!_words.ContainsKey(word.YRow))
            {
                this._words.TryAdd(word.YRow, new SortedDictionary<int, OCRWord>());
            }
            // TryAdd keeps the first word at a given YRow and X1; a later word at the same spot is
            // dropped.
            this._words[word.YRow].TryAdd(word.BoundingBox.X1, word);
        }

        public int WordCount
        {
            get => this._words != null ? this._words.Count : 0;
        }

        public string[] GetWords()
        {
            List<string> result = new List<string>();
            foreach(var row in this._words.Values)
            {
                foreach(var col in row.Values)
                {
                    result.Add(col.Text);
                }
            }
            return result.ToArray();
        }
    }
}
