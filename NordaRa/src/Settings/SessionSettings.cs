/*
 * Stores per-session values in two keyed collections, one for Int64 numbers and one for strings,
 * plus the last open/save directory. Each getter returns the stored value, or the caller's default
 * when the key is absent. Each setter replaces any existing entry for the key, so the last write
 * wins.
 */
using System;
using System.Collections.Generic;
using NordaRa.GeneralTypes;

namespace NordaRa.Settings
{
    public class SessionSettings
    {
        public String OpenAndSaveContainerInitialDirectory = "";
        public SerializableDictionary<String, Int64> NumericValueList = new SerializableDictionary<String, Int64>();
        public SerializableDictionary<String, String> StringValueList = new SerializableDictionary<String, String>();

        /// <summary>
        /// Reading never adds the key, so a missing key gives plDefaultValue each time until
        /// SetNumericValue stores one.
        /// </summary>
        public Int64 GetNumericValue(String psKey, Int64 plDefaultValue)
        {
            Int64 returned = plDefaultValue;
            String use = psKey;
            if (NumericValueList.ContainsKey(use))
            {
                returned = NumericValueList[use];
            }
            return returned;
        }

        public void SetStringValue(String psKey, String psValue)
        {
            String use = psKey;
            // The old entry is removed first so that Add always inserts a single fresh entry for
            // the key, whether or not it existed.
            if (StringValueList.ContainsKey(use))
            {
                StringValueList.Remove(use);
            }
            StringValueList.Add(use, psValue);
        }

        public String GetStringValue(String psKey, String psDefaultValue)
        {
            String returned = psDefaultValue;
            String use = psKey;
            if (StringValueList.ContainsKey(use))
            {
                returned = StringValueList[use];
            }
            return returned;
        }

        public void SetNumericValue(String psKey, Int64 plValue)
        {
            String use = psKey;
            // Same replace-by-remove-then-add order as SetStringValue, applied to the numeric
            // list.
            if (NumericValueList.ContainsKey(use))
            {
                NumericValueList.Remove(use);
            }
            NumericValueList.Add(use, plValue);
        }
    }
}
