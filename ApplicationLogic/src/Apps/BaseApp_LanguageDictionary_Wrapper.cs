/*
 * Holds an application identifier and two nested string-keyed dictionaries, marked serializable so
 * the whole object can be stored or transferred.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Database;
using Microsoft.Win32;
using NordaRa.GeneralTypes;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class BaseApp_LanguageDictionary_Wrapper
    {
        public string AppGlobalID { get;set;}
        /// <summary>
        /// Each outer key maps to its own inner string-to-string dictionary.
        /// </summary>
        public SerializableDictionary<string, SerializableDictionary<string,string>> Dictionary { get; set; }
        public SerializableDictionary<string, SerializableDictionary<string, string>> MessageDictionary { get; set; }
	}
}
