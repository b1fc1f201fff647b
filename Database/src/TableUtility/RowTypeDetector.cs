/*
 * Detects column types for a row layout by keeping one TypeDetector per column and passing each
 * value of a row to the detector at the same index. The row counts as finished only when every
 * column detector is finished. GetDetectedTypes returns their results in column order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Database.TableUtility
{
    public class RowTypeDetector
    {
        private List<TypeDetector> TypeDetectors;

        /// <summary>
        /// Also true when there are no columns.
        /// </summary>
        public bool Finished
        {
            get
            {
                foreach (var detector in TypeDetectors)
                    if (!detector.Finished)
                        return false;
                return true;
            }
        }

        public RowTypeDetector(int rowLength, bool valueAsText, int confirmThreshold) : this(rowLength, valueAsText, confirmThreshold, CultureInfo.CurrentCulture)
        { }

        public RowTypeDetector(int rowLength, bool valueAsText, int confirmThreshold, CultureInfo cultInfo)
        {
            TypeDetectors = new List<TypeDetector>();

            for (int i = 0; i < rowLength; i++)
                TypeDetectors.Add(new TypeDetector(valueAsText, confirmThreshold, cultInfo));
        }

        public Type[] GetDetectedTypes()
        {
            Type[] returnArray = new Type[TypeDetectors.Count];

            int i = 0;
            foreach (var detector in TypeDetectors)
            {
                returnArray[i] = detector.GetDetectedType();
                i++;
            }

            return returnArray;
        }

        /// <summary>
        /// Values beyond the detector count are ignored, and a shorter row throws on indexing; the
        /// same holds for every overload.
        /// </summary>
        public void DetectTypes(object[] values)
        {
            for (int i = 0; i < TypeDetectors.Count; i++)
                TypeDetectors[i].DetectType(values[i]);
        }

        public void DetectTypes(List<object?> values)
        {
            for (int i = 0; i < TypeDetectors.Count; i++)
                TypeDetectors[i].DetectType(values[i]);
        }

        public void DetectTypes(string?[] values)
        {
            for (int i = 0; i < TypeDetectors.Count; i++)
                TypeDetectors[i].DetectType(values[i]);
        }

        public void DetectTypes(List<string?> values)
        {
            for (int i = 0; i < TypeDetectors.Count; i++)
                TypeDetectors[i].DetectType(values[i]);
        }

        /// <summary>
        /// Only the stored type changes. The current index and confirmation count stay as they
        /// were, so later DetectType calls can still move the column to a type further along the
        /// supported list.
        /// </summary>
        public void SetTypeManual(int index, Type type)
        {
            TypeDetectors[index]._DataType = type;
        }

        public void SetCulture(CultureInfo info)
        {
            TypeDetectors.ForEach(t => t.SetCulture(info));
        }
    }
}
