/*
 * Stores an app's localized display texts in two nested tables, one for item texts and one for
 * messages, each keyed first by language ID and then by item or message key. Most writers trim and
 * lowercase both the language and the key before storing them, and every reader does the same
 * before looking up. The parameter-signature methods build composite keys such as "color|text" and
 * pass them to the add helpers, and lookups can fall back to the "dev" language. Other members
 * merge imported wrappers, prune keys that are no longer used, and report which languages have
 * content or empty entries.
 */
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using NordaRa.GeneralTypes;
using System;
using System.Collections.Generic;

namespace ApplicationLogic.Apps
{

    /// <summary>
    /// Both tables have the same shape (language, then key, then display text), but item texts and
    /// messages are kept apart, so every operation exists in a Language and a Message variant.
    /// </summary>
    [System.Serializable()]
    public class BaseApp_LanguageHandler
    {

        #region Properties

        //The language dictionary works like this Language-> Itemname (lower) -> Displayvalue;
        public SerializableDictionary<string, SerializableDictionary<string, string>> LanguageDictionary { get; set; }
        /// <summary>
        /// Has the same shape as LanguageDictionary, but holds message texts; it is read and
        /// written only by the Message-named methods, DeleteLanguage, AddLanguage and the
        /// language-listing methods.
        /// </summary>
        public SerializableDictionary<string, SerializableDictionary<string, string>> MessageDictionary { get; set; }
        /// <summary>
        /// Scans the tables on every access; true if any language holds at least one key, even when
        /// every value is an empty string.
        /// </summary>
        public bool HasEntries { get { return CheckForItemEntries(); } }
        public bool HasMessages { get { return CheckForMessages(); } }
        /// <summary>
        /// True as soon as any language key exists, even if all of the inner dictionaries are empty
        /// or null, so it says less than HasEntries.
        /// </summary>
        public bool HasLanguages { get { return LanguageDictionary != null && LanguageDictionary.Count > 0; } }
        public bool HasMessageLanguages { get { return MessageDictionary != null && MessageDictionary.Count > 0; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Both tables start empty rather than null. The public setters can still replace them with
        /// null, which is why most methods recreate them or check for null before use.
        /// </summary>
        public BaseApp_LanguageHandler()
        {
            LanguageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            MessageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Merges a wrapper's item and message tables into this handler and returns true only if at
        /// least one language or entry was taken over.
        /// </summary>
        public bool ImportLocalizationWrapper(BaseApp_LanguageDictionary_Wrapper locWrap)
        {
            if (locWrap == null)
            {
                return false;
            }

            // An empty or missing wrapper on both sides is treated as nothing to import, and the
            // method returns false before touching either table.
            if ((locWrap.Dictionary == null || locWrap.Dictionary.Count == 0) && (locWrap.MessageDictionary == null || locWrap.MessageDictionary.Count == 0))
            {
                return false;
            }

            if (LanguageDictionary == null)
            {
                LanguageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            if (MessageDictionary == null)
            {
                MessageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            // Set by any addition or overwrite in either table, so a wrapper that holds only blank
            // keys or values for languages that already exist yields false.
            bool itemExists = false;

            if (locWrap.Dictionary != null)
            {
                foreach (string lang in locWrap.Dictionary.Keys)
                {
                    if (locWrap.Dictionary[lang] != null && locWrap.Dictionary[lang].Count > 0)
                    {
                        // The language key is normalized, for example " DE " becomes "de". A
                        // language that is not yet present receives the incoming inner dictionary
                        // as a whole, without the per-key trimming, lowercasing and blank
                        // filtering that the merge branch below applies.
                        if (!LanguageDictionary.ContainsKey(lang.Trim().ToLower()))
                        {
                            LanguageDictionary.TryAdd(lang.Trim().ToLower(), locWrap.Dictionary[lang]);
                            itemExists = true;
                        }
                        else
                        {
                            foreach (var item in locWrap.Dictionary[lang])
                            {
                                // In the merge branch, entries with a blank key or blank value are
                                // skipped, so an import can never erase an existing text with an
                                // empty one; non-blank values overwrite what is stored.
                                if (!string.IsNullOrWhiteSpace(item.Key) && !string.IsNullOrWhiteSpace(item.Value))
                                {
                                    if (!LanguageDictionary[lang.Trim().ToLower()].ContainsKey(item.Key.Trim().ToLower()))
                                    {
                                        LanguageDictionary[lang.Trim().ToLower()].TryAdd(item.Key.Trim().ToLower(), item.Value);
                                    }
                                    else
                                    {
                                        LanguageDictionary[lang.Trim().ToLower()][item.Key.Trim().ToLower()] = item.Value;
                                    }

                                    itemExists = true;
                                }
                            }
                        }
                    }
                }
            }

            // Messages follow exactly the same rules as items: new languages are added whole, and
            // existing ones are merged key by key with blanks skipped.
            if (locWrap.MessageDictionary != null)
            {
                foreach (string lang in locWrap.MessageDictionary.Keys)
                {
                    if (locWrap.MessageDictionary[lang] != null && locWrap.MessageDictionary[lang].Count > 0)
                    {
                        if (!MessageDictionary.ContainsKey(lang.Trim().ToLower()))
                        {
                            MessageDictionary.TryAdd(lang.Trim().ToLower(), locWrap.MessageDictionary[lang]);
                            itemExists = true;
                        }
                        else
                        {
                            foreach (var item in locWrap.MessageDictionary[lang])
                            {
                                if (!string.IsNullOrWhiteSpace(item.Key) && !string.IsNullOrWhiteSpace(item.Value))
                                {
                                    if (!MessageDictionary[lang.Trim().ToLower()].ContainsKey(item.Key.Trim().ToLower()))
                                    {
                                        MessageDictionary[lang.Trim().ToLower()].TryAdd(item.Key.Trim().ToLower(), item.Value);
                                    }
                                    else
                                    {
                                        MessageDictionary[lang.Trim().ToLower()][item.Key.Trim().ToLower()] = item.Value;
                                    }

                                    itemExists = true;
                                }
                            }
                        }
                    }
                }
            }

            return itemExists;
        }

        /// <summary>
        /// Makes sure localization keys exist for one parameter in one language without overwriting
        /// texts that are already filled in. It uses AddEntryIfMissingOrEmpty, so an existing
        /// non-blank translation survives and only missing or blank entries get the parameter's
        /// current text.
        /// </summary>
        public void InitEntry(BaseParameterSignature parSig, string langID, AppNodeHandler appHandler)
        {
            //Ensures that an empty entry exists for the given parameter and valuelist items
            //This is done when initializing an app in design configurator for the first time, to ensure
            //we have empty entries for all items that can be localized.
            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            if (parSig == null || string.IsNullOrWhiteSpace(parSig.Name))
            {
                return;
            }

            // Composite keys use the trimmed, lowercased parameter name plus a suffix. For a name
            // of " Color " the keys become "color|text", "color|description" and
            // "color|subdescription", because the add helper lowercases the whole key.
            string itemName = parSig.Name.Trim().ToLower();
            AddEntryIfMissingOrEmpty($"{itemName}|Text", langID, parSig.Text);
            AddEntryIfMissingOrEmpty($"{itemName}|Description", langID, parSig.Description);
            AddEntryIfMissingOrEmpty($"{itemName}|SubDescription", langID, parSig.SubDescription);

            if (parSig is ValueListParameterSignature vlParSig)
            {
                //better get the entire valuelist as well
                //but we do not do this for entry valuelist that are functions
                if (string.IsNullOrWhiteSpace(vlParSig.ValueListFunctionName) || vlParSig.ParentApp == null)
                {
                    if (vlParSig.ValueList != null && vlParSig.ValueList.Count > 0)
                    {
                        foreach (var vlItem in vlParSig.ValueList)
                        {
                            if (vlItem.Value is string vlItemValueStr)
                            {
                                if (!string.IsNullOrWhiteSpace(vlItemValueStr))
                                {
                                    AddEntryIfMissingOrEmpty($"{itemName}|{vlItemValueStr.Trim().ToLower()}|Text", langID, vlItem.DisplayValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same key scheme as InitEntry, but it goes through AddOrRefreshEntry, so every key is
        /// overwritten with the parameter's current text, including blank texts, which are stored
        /// as an empty string.
        /// </summary>
        public void RefreshEntry(BaseParameterSignature parSig, string langID, AppNodeHandler appHandler)
        {
            //Do a full refresh of all values from the parameter. If empty, do not add to avoid cluttering up.

            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            if (parSig == null || string.IsNullOrWhiteSpace(parSig.Name))
            {
                return;
            }

            string itemName = parSig.Name.Trim().ToLower();

            AddOrRefreshEntry($"{itemName}|Text", langID, parSig.Text);
            AddOrRefreshEntry($"{itemName}|Description", langID, parSig.Description);
            AddOrRefreshEntry($"{itemName}|SubDescription", langID, parSig.SubDescription);

            if (parSig is ValueListParameterSignature vlParSig)
            {
                //better get the entire valuelist as well
                //but we do not do this for entry valuelist that are functions
                if (string.IsNullOrWhiteSpace(vlParSig.ValueListFunctionName) || vlParSig.ParentApp == null)
                {
                    if (vlParSig.ValueList != null && vlParSig.ValueList.Count > 0)
                    {
                        foreach (var vlItem in vlParSig.ValueList)
                        {
                            if (vlItem.Value is string vlItemValueStr)
                            {
                                if (!string.IsNullOrWhiteSpace(vlItemValueStr))
                                {
                                    AddOrRefreshEntry($"{itemName}|{vlItemValueStr.Trim().ToLower()}|Text", langID, vlItem.DisplayValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a message key from every language at once. Null language tables are skipped, and
        /// a key that is absent in a language is simply not removed there.
        /// </summary>
        public void RemoveMessage(string msgKey)
        {
            if (MessageDictionary == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return;
            }

            msgKey = msgKey.ToLower().Trim();
            foreach (var lang in MessageDictionary.Values)
            {
                if (lang != null)
                {
                    lang.Remove(msgKey);
                }
            }
        }

        /// <summary>
        /// Writes the key through AddOrRefreshMessage once for each language listed by
        /// Application.LanguageHandler.AvailableLanguages, always with an empty display value.
        /// </summary>
        public void InitMessage(string msgKey)
        {
            //Ensures that an empty entry exists for the given message
            //This is done when initializing an app in design configurator for the first time, to ensure
            //we have empty entries for all items that can be localized.
            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return;
            }

            foreach (string lang in Application.LanguageHandler.AvailableLanguages)
            {
                AddOrRefreshMessage(msgKey, lang, string.Empty);
            }
        }

        /// <summary>
        /// Replaces the whole message table with the imported one. A null or empty import leaves
        /// the current messages untouched.
        /// </summary>
        public void ImportAndRefreshMessageDictionary(Dictionary<string, SortedDictionary<string, string>> importDict)
        {
            //This will just wipe out the entire thing and import again. Not most efficient but..

            if (importDict == null || importDict.Count == 0)
            {
                return;
            }

            // The old table object is cleared before it is dropped, so anything else still holding
            // a reference to it sees an empty table.
            MessageDictionary.Clear();
            MessageDictionary = null;
            MessageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();

            foreach (string lang in importDict.Keys)
            {
                // A language whose inner dictionary is null is left out completely. Unlike the
                // other writers, this loop stores language IDs and keys exactly as given, without
                // trimming or lowercasing, so lookups only find them when they are already
                // lowercase and trimmed.
                if (importDict[lang] != null)
                {
                    MessageDictionary.TryAdd(lang, new SerializableDictionary<string, string>());

                    foreach (string key in importDict[lang].Keys)
                    {
                        // Blank imported values are stored as an empty string, which keeps the key
                        // present so that IsLocalizationIncomplete still counts it as
                        // untranslated.
                        if (string.IsNullOrWhiteSpace(importDict[lang][key]))
                        {
                            MessageDictionary[lang].TryAdd(key, string.Empty);
                        }
                        else
                        {
                            MessageDictionary[lang].TryAdd(key, importDict[lang][key]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upsert for one message: the language table is created if missing, and the value is
        /// always replaced, with a blank value stored as an empty string.
        /// </summary>
        public void AddOrRefreshMessage(string msgKey, string langID, string displayValue)
        {
            // The table is recreated before the argument checks, so even a call that returns early
            // leaves MessageDictionary non-null.
            if (MessageDictionary == null)
            {
                MessageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            //Adds an itemkey to the given language. The itemKey should ALWAYS be in lower text
            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(displayValue))
            {
                displayValue = string.Empty;
            }

            msgKey = msgKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (!MessageDictionary.ContainsKey(langID))
            {
                MessageDictionary.TryAdd(langID, new SerializableDictionary<string, string>());
            }

            if (!MessageDictionary[langID].ContainsKey(msgKey))
            {
                MessageDictionary[langID].TryAdd(msgKey, displayValue);
            }
            else
            {
                MessageDictionary[langID][msgKey] = displayValue;
            }
        }

        /// <summary>
        /// Like AddOrRefreshEntry, but an existing key is overwritten only when its current value
        /// is blank. For example, if "color|text" already holds "Farbe", a call with "Color" leaves
        /// "Farbe" in place; if it holds "", the call stores "Color".
        /// </summary>
        public void AddEntryIfMissingOrEmpty(string itemKey, string langID, string displayValue)
        {
            if (LanguageDictionary == null)
            {
                LanguageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            //Adds an itemkey to the given language. The itemKey should ALWAYS be in lower text
            if (string.IsNullOrWhiteSpace(itemKey))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(displayValue))
            {
                displayValue = string.Empty;
            }

            itemKey = itemKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (!LanguageDictionary.ContainsKey(langID))
            {
                LanguageDictionary.TryAdd(langID, new SerializableDictionary<string, string>());
            }

            if (!LanguageDictionary[langID].ContainsKey(itemKey))
            {
                LanguageDictionary[langID].TryAdd(itemKey, displayValue);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(LanguageDictionary[langID][itemKey]))
                {
                    LanguageDictionary[langID][itemKey] = displayValue;
                }
            }
        }

        /// <summary>
        /// Removes a language from both tables. Each inner dictionary is cleared before its slot is
        /// set to null and removed, so other holders of that inner object see it empty.
        /// </summary>
        public void DeleteLanguage(string langID)
        {
            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            langID = langID.Trim().ToLower();

            if (LanguageDictionary != null && LanguageDictionary.ContainsKey(langID))
            {
                if (LanguageDictionary[langID] != null)
                {
                    LanguageDictionary[langID].Clear();
                }

                LanguageDictionary[langID] = null;
                LanguageDictionary.Remove(langID);
            }

            if (MessageDictionary != null && MessageDictionary.ContainsKey(langID))
            {
                if (MessageDictionary[langID] != null)
                {
                    MessageDictionary[langID].Clear();
                }

                MessageDictionary[langID] = null;
                MessageDictionary.Remove(langID);
            }
        }

        /// <summary>
        /// Ensures the language exists in both tables. If it is already present, its inner
        /// dictionaries are replaced by new empty ones, so any stored texts for that language are
        /// dropped.
        /// </summary>
        public void AddLanguage(string langID)
        {
            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            langID = langID.Trim().ToLower();

            if (LanguageDictionary == null)
            {
                LanguageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            if (MessageDictionary == null)
            {
                MessageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            if (LanguageDictionary.ContainsKey(langID))
            {
                LanguageDictionary[langID] = new SerializableDictionary<string, string>();
            }
            else
            {
                LanguageDictionary.TryAdd(langID, new SerializableDictionary<string, string>());
            }

            if (MessageDictionary.ContainsKey(langID))
            {
                MessageDictionary[langID] = new SerializableDictionary<string, string>();
            }
            else
            {
                MessageDictionary.TryAdd(langID, new SerializableDictionary<string, string>());
            }
        }

        /// <summary>
        /// Unconditional upsert for one item text: it creates the language if needed and always
        /// replaces the value, with a blank value stored as an empty string. RefreshEntry relies on
        /// this to keep keys in sync with the parameter's current texts.
        /// </summary>
        public void AddOrRefreshEntry(string itemKey, string langID, string displayValue)
        {
            if (LanguageDictionary == null)
            {
                LanguageDictionary = new SerializableDictionary<string, SerializableDictionary<string, string>>();
            }

            //Adds an itemkey to the given language. The itemKey should ALWAYS be in lower text
            if (string.IsNullOrWhiteSpace(itemKey))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(displayValue))
            {
                displayValue = string.Empty;
            }

            itemKey = itemKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (!LanguageDictionary.ContainsKey(langID))
            {
                LanguageDictionary.TryAdd(langID, new SerializableDictionary<string, string>());
            }

            if (!LanguageDictionary[langID].ContainsKey(itemKey))
            {
                LanguageDictionary[langID].TryAdd(itemKey, displayValue);
            }
            else
            {
                LanguageDictionary[langID][itemKey] = displayValue;
            }
        }

        /// <summary>
        /// Returns the stored text for the requested language if the key exists there, even when
        /// that text is an empty string. Only a missing key leads to the "dev" fallback, and null
        /// means the key was found nowhere.
        /// </summary>
        public string? GetDisplayValue(string itemKey, string langID, bool useFallback = true)
        {
            //Get the actual display value for a text, in the given language
            if (string.IsNullOrWhiteSpace(itemKey))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return null;
            }

            itemKey = itemKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            // Example: key "Color|Text" with language "DE" is normalized to "color|text" and "de";
            // if "de" lacks it, the "dev" table is tried when useFallback is true.
            if (LanguageDictionary.ContainsKey(langID))
            {
                if (LanguageDictionary[langID] != null && LanguageDictionary[langID].ContainsKey(itemKey))
                {
                    return LanguageDictionary[langID][itemKey];
                }
            }

            if (!useFallback)
            {
                return null;
            }

            //If we don't find it, try to fall back to the development language
            if (LanguageDictionary.ContainsKey("dev"))
            {
                if (LanguageDictionary["dev"] != null && LanguageDictionary["dev"].ContainsKey(itemKey))
                {
                    return LanguageDictionary["dev"][itemKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetDisplayValue for the message table, using the same normalization and the same
        /// "dev" fallback rules.
        /// </summary>
        public string? GetMessageDisplayValue(string msgKey, string langID, bool useFallback = true)
        {
            //Get the actual display value for a text, in the given language
            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return null;
            }

            msgKey = msgKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (MessageDictionary.ContainsKey(langID))
            {
                if (MessageDictionary[langID] != null && MessageDictionary[langID].ContainsKey(msgKey))
                {
                    return MessageDictionary[langID][msgKey];
                }
            }

            if (!useFallback)
            {
                return null;
            }

            //If we don't find it, try to fall back to the development language
            if (MessageDictionary.ContainsKey("dev"))
            {
                if (MessageDictionary["dev"] != null && MessageDictionary["dev"].ContainsKey(msgKey))
                {
                    return MessageDictionary["dev"][msgKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetDisplayValue, a stored empty string counts as absent here. A whitespace-only
        /// value would still count as present, but the add helpers store blank values as an empty
        /// string.
        /// </summary>
        public bool HasDisplayValue(string itemKey, string langID)
        {
            //Return TRUE if we have a display-value AND its PRECISELY in the given language (no fallbacks)

            if (string.IsNullOrWhiteSpace(itemKey))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return false;
            }

            itemKey = itemKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (LanguageDictionary.ContainsKey(langID))
            {
                if (LanguageDictionary[langID] != null && LanguageDictionary[langID].ContainsKey(itemKey))
                {
                    if (!string.IsNullOrEmpty(LanguageDictionary[langID][itemKey]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A key counts as existing even if every language holds only an empty string for it.
        /// </summary>
        public bool MessageKeyExists(string msgKey)
        {
            //Check if ANY language contains this message item key
            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return false;
            }

            if (MessageDictionary == null || MessageDictionary.Count == 0)
            {
                return false;
            }

            msgKey = msgKey.ToLower().Trim();

            foreach (var lang in MessageDictionary.Values)
            {
                if (lang.ContainsKey(msgKey))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors HasDisplayValue for messages: the key must hold a non-empty value in exactly
        /// this language, and "dev" is never consulted.
        /// </summary>
        public bool HasMessageDisplayValue(string msgKey, string langID)
        {
            //Return TRUE if we have a display-value AND its PRECISELY in the given language (no fallbacks)

            if (string.IsNullOrWhiteSpace(msgKey))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(langID))
            {
                return false;
            }

            msgKey = msgKey.ToLower().Trim();
            langID = langID.ToLower().Trim();

            if (MessageDictionary.ContainsKey(langID))
            {
                if (MessageDictionary[langID] != null && MessageDictionary[langID].ContainsKey(msgKey))
                {
                    if (!string.IsNullOrEmpty(MessageDictionary[langID][msgKey]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Backs HasEntries: true as soon as any non-null language table has at least one key,
        /// whatever its values.
        /// </summary>
        private bool CheckForItemEntries()
        {
            //See if we have any values at all, in any language

            if (!HasLanguages)
            {
                return false;
            }

            foreach (var lang in LanguageDictionary.Values)
            {
                if (lang != null && lang.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Backs HasMessages in the same way for the message table.
        /// </summary>
        private bool CheckForMessages()
        {
            //See if we have any values at all, in any language

            if (!HasMessageLanguages)
            {
                return false;
            }

            foreach (var lang in MessageDictionary.Values)
            {
                if (lang != null && lang.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the union of language IDs from both tables, lowercased and trimmed. Languages
        /// whose inner tables are empty, and "dev", are included, and the HashSet collapses a
        /// language that appears in both tables into one entry.
        /// </summary>
        public HashSet<string> GetLanguageIDsKnown()
        {
            //Used by configurators to show to user. We will also optimize here by not listing out empty dictionaries

            HashSet<string> returnList = new HashSet<string>();

            if (LanguageDictionary != null && LanguageDictionary.Count > 0)
            {
                foreach (string key in LanguageDictionary.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        returnList.Add(key.Trim().ToLower());
                    }
                }
            }

            if (MessageDictionary != null && MessageDictionary.Count > 0)
            {
                foreach (string key in MessageDictionary.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        returnList.Add(key.Trim().ToLower());
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Returns true at the first null or empty value found in any language other than "dev",
        /// checking item texts first and then messages. "dev" is skipped because it serves as the
        /// fallback and not as a translation target.
        /// </summary>
        public bool IsLocalizationIncomplete()
        {
            //Check if any entry is empty, meaning it's not fully translated
            //Returns TRUE if something is missing, otherwise FALSE

            if (LanguageDictionary != null && LanguageDictionary.Count > 0)
            {
                foreach (string langKey in LanguageDictionary.Keys)
                {
                    // The "dev" check ignores case and surrounding spaces, so " DEV " is skipped
                    // too.
                    if (!string.IsNullOrWhiteSpace(langKey) && !string.Equals("dev", langKey.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (string item in LanguageDictionary[langKey].Values)
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            if (MessageDictionary != null && MessageDictionary.Count > 0)
            {
                foreach (string langKey in MessageDictionary.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(langKey) && !string.Equals("dev", langKey.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (string message in MessageDictionary[langKey].Values)
                        {
                            if (string.IsNullOrEmpty(message))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the languages other than "dev" that have at least one non-empty value in either
        /// table. The IDs are returned in upper case, for example "de" becomes "DE", unlike
        /// GetLanguageIDsKnown, which returns lowercase IDs.
        /// </summary>
        public HashSet<string> GetLanguageIDsWithContent()
        {
            //Used by configurators to show to user. This is the actual content languages, no dictionaries just there
            //Remove development language as well
            //This is -NOT- the same as HasDisplayValue!! !, that checks only for a specific language. This checks for content, regardless of language.

            HashSet<string> returnList = new HashSet<string>();

            if (LanguageDictionary != null && LanguageDictionary.Count > 0)
            {
                foreach (string langKey in LanguageDictionary.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(langKey) && !string.Equals("dev", langKey.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!returnList.Contains(langKey.Trim().ToLower()))
                        {
                            // The inner loop stops at the first non-empty value, so a language is
                            // added after one hit rather than after scanning all of its keys.
                            foreach (string item in LanguageDictionary[langKey].Values)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    returnList.Add(langKey.Trim().ToUpper());
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Message languages are added into the same set, so a language with content only in
            // its messages still appears, and the HashSet prevents duplicates of the same
            // upper-case ID.
            if (MessageDictionary != null && MessageDictionary.Count > 0)
            {
                foreach (string langKey in MessageDictionary.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(langKey) && !string.Equals("dev", langKey.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!returnList.Contains(langKey.Trim().ToLower()))
                        {
                            foreach (string message in MessageDictionary[langKey].Values)
                            {
                                if (!string.IsNullOrEmpty(message))
                                {
                                    returnList.Add(langKey.Trim().ToUpper());
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Removes from every item language each key that is not in itemKeysUsed, then drops
        /// languages left empty. MessageDictionary is not touched.
        /// </summary>
        public void RefreshLanguageDictionary(HashSet<string> itemKeysUsed)
        {
            //Wipe out ALL item keys that are not used, for all languages
            //This is typically run at export, to make sure we don't export a bunch of junk

            HashSet<string> langToWipe = new HashSet<string>();
            HashSet<string> itemKeysUsedWrk = new HashSet<string>();

            //convert the hashset to lower case to do the compare
            foreach (string item in itemKeysUsed)
            {
                // Used keys are compared in trimmed, lowercase form, and blank entries are
                // ignored. For example, "Color|Text" in the used set keeps the stored key
                // "color|text".
                if (!string.IsNullOrWhiteSpace(item))
                {
                    itemKeysUsedWrk.Add(item.Trim().ToLower());
                }
            }

            //but also include special keys that we don't want to mess with
            itemKeysUsedWrk.Add("{appmeta|name}");
            itemKeysUsedWrk.Add("{appmeta|desc}");
            itemKeysUsedWrk.Add("{appmeta|keywords}");

            foreach (var language in LanguageDictionary.Keys)
            {
                if (LanguageDictionary[language] != null && LanguageDictionary[language].Count > 0)
                {
                    // Keys to remove are collected first and deleted in a second step, so the
                    // language's key collection is not modified while it is being enumerated.
                    HashSet<string> itemKeysToBeRemovedForThisLanguage = new HashSet<string>();

                    //first step, figure out which keys we want to nuke
                    foreach (var itemKey in LanguageDictionary[language].Keys)
                    {
                        if (!string.IsNullOrWhiteSpace(itemKey))
                        {
                            string itemKeyWrk = itemKey.ToLower().Trim();

                            // Example: with a used set of {"color|text"} and a language holding
                            // "color|text" and "size|text", only "size|text" is marked for
                            // removal.
                            if (!itemKeysUsedWrk.Contains(itemKeyWrk))
                            {
                                //it can go, this key is not used!
                                itemKeysToBeRemovedForThisLanguage.Add(itemKey);
                            }
                        }
                    }

                    //second step, clean up in this language
                    if (itemKeysToBeRemovedForThisLanguage.Count > 0)
                    {
                        foreach (string itemKeyToBeRemoved in itemKeysToBeRemovedForThisLanguage)
                        {
                            try
                            {
                                // The original stored key is removed, not its normalized form, so
                                // stored keys that differ in case or spacing are still found and
                                // deleted.
                                LanguageDictionary[language].Remove(itemKeyToBeRemoved);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }

            //do a final cleanup, find languages that are totally empty
            langToWipe.Clear();
            // Languages are again collected before removal so that the outer key collection is not
            // changed during enumeration. This also removes languages that were already empty or
            // null before pruning.
            foreach (var language in LanguageDictionary.Keys)
            {
                if (LanguageDictionary[language] == null || LanguageDictionary[language].Count == 0)
                {
                    langToWipe.Add(language);
                }
            }

            foreach (var lang in langToWipe)
            {
                try
                {
                    if (LanguageDictionary[lang] != null)
                    {
                        LanguageDictionary[lang].Clear();
                    }

                    LanguageDictionary.Remove(lang);
                }
                catch (Exception) { }
            }

            //clean up
            itemKeysUsedWrk.Clear();
            itemKeysUsedWrk = null;
            langToWipe.Clear();
            langToWipe = null;
        }

        #endregion

    }
}
