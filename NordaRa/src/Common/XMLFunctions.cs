/*
 * Converts objects to and from XML strings through XmlSerializer and reads values out of XPath
 * navigators. Serializers for plain serialization are built once per type and kept in a shared,
 * locked cache, so every ObjectToString and StringToObject call for the same type reuses one
 * instance. ObjectToLocalization instead walks the object's properties, deciding for each whether
 * it is emitted as an element or ignored, and builds an uncached serializer from those overrides.
 * The XPath helpers return only the first matching node.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Security.Cryptography;

namespace NordaRa.Common
{
    public class XMLFunctions
    {
        // Private Cache
        static Dictionary<string, XmlSerializer> XMLCache = new Dictionary<string, XmlSerializer>();

        #region XML Serialization
        /// <summary>
        /// The cache key is only the type's name, so the extraTypes are not part of it: a type
        /// keeps the serializer built with the extraTypes of whichever call first created it.
        /// </summary>
        internal static XmlSerializer XMLCacheCreate(Type type, Type[] extraTypes)
        {
            string key = type.ToString();

            // Dictionary is not safe for concurrent writes, and the lock also makes check-then-add
            // atomic, so two callers cannot both add the same key.
            lock (XMLCache)
            {
                if (!XMLCache.ContainsKey(key))
                    XMLCache.Add(key, new XmlSerializer(type, extraTypes));

                // Read under the lock too, since another caller may be adding a key meanwhile.
                return (XMLCache[key]);
            }
        }

        public static string ObjectToString(object poObjectToSerialize, Type[] extraTypes)
        {
            // The serializer is chosen by the object's runtime type, so a derived object is
            // written under its own root element.
            XmlSerializer oSerializer = XMLCacheCreate(poObjectToSerialize.GetType(), extraTypes);

            // *** The XML document is held in a string
            StringWriter sw = new StringWriter();
            // Entitize writes line breaks inside text as character references, so they survive a
            // later read unchanged.
            oSerializer.Serialize(XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }), poObjectToSerialize);

            return sw.ToString();
        }

        public static string ObjectToString(object poObjectToSerialize, Type type, Type[] extraTypes)
        {
            // The caller picks the type, which may differ from the runtime type; the cache entry
            // is shared with any other call that uses that type.
            XmlSerializer oSerializer = XMLCacheCreate(type, extraTypes);

            // *** The XML document is held in a string
            StringWriter sw = new StringWriter();
            oSerializer.Serialize(XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }), poObjectToSerialize);

            return sw.ToString();
        }

        public static object StringToObject(string psSerializedObject, Type poObjectType, Type[] extraTypes)
        {
            // Only the empty string short-circuits to null; any other input must be XML the
            // serializer accepts. The caller casts the result.
            if ((psSerializedObject == ""))
                return null;

            XmlSerializer serializer = XMLFunctions.XMLCacheCreate(poObjectType, extraTypes);
            StringReader strReader = new StringReader(psSerializedObject);
            // IgnoreWhitespace is false so whitespace-only text is kept in deserialized string
            // values.
            return serializer.Deserialize(XmlReader.Create(strReader, new XmlReaderSettings { IgnoreWhitespace = false }));
        }

        public static object StringToObject(string psSerializedObject, Type poObjectType)
        {
            if ((psSerializedObject == ""))
                return null;

            // An empty extraTypes list is used only if this type is not cached yet; otherwise the
            // existing serializer, with its extraTypes, is returned.
            XmlSerializer serializer = XMLFunctions.XMLCacheCreate(poObjectType, new Type[] { });
            StringReader strReader = new StringReader(psSerializedObject);
            return serializer.Deserialize(XmlReader.Create(strReader, new XmlReaderSettings { IgnoreWhitespace = false }));
        }

        public static string ObjectToLocalization(object o, Type basetype)
        {
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            HashSet<string> set = new HashSet<string>();
            GetLocalizationOverrides(o, in overrides, set);

            // Serializers built with overrides are not put in the cache, so each call constructs a
            // new one.
            XmlSerializer ser = new XmlSerializer(basetype, overrides);

            // *** The XML document is held in a string
            StringWriter sw = new StringWriter();
            ser.Serialize(XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }), o);

            return sw.ToString();
        }

        /// <summary>
        /// The in modifier only stops the reference being reassigned; Add still fills the caller's
        /// overrides object.
        /// </summary>
        static void GetLocalizationOverrides(object o, in XmlAttributeOverrides overrides, HashSet<string> set)
        {
            // Reassigning here affects only this call, so a null set is never shared with
            // recursive calls.
            if (set == null)
                set = new HashSet<string>();
            if (o == null)
                return;
            if (o is string)
                return;

            // Only list items are recursed into; a non-list property that holds an object gets an
            // element override but its own properties are not visited.
            foreach (PropertyInfo prop in o.GetType().GetProperties())
            {
                XmlAttributes attr = new XmlAttributes();

                if (ReflectionHelper.IncludePropertyInLocalization(prop))
                {
                    // Handle child items
                    if (prop.GetValue(o) is IList l)
                    {
                        foreach (var item in l)
                        {
                            GetLocalizationOverrides(item, in overrides, set);
                        }
                    }
                    else
                    {
                        // A list property is left with empty attributes and no element override,
                        // only its items are examined.
                        attr.XmlElements.Add(new XmlElementAttribute(prop.Name));
                    }
                }
                else
                {
                    attr.XmlIgnore = true;
                }

                // The first visit of a declaring type and property decides its override; for
                // example, two list items of the same type register that type's properties once,
                // from the first item.
                string name = $"{prop.DeclaringType}_{prop.Name}";
                if (!set.Contains(name))
                {
                    overrides.Add(prop.DeclaringType, prop.Name, attr);
                    set.Add(name);
                }
            }
        }


        #endregion

        #region XPath helpers
        /// <summary>
        /// Returns the Value of the Node identified by XPath, or DefaultValue if not found.
        /// </summary>
        public static string GetXmlValue(XPathNavigator Nav, string XPath, string DefaultValue)
        {
            XPathNodeIterator ni;
            try
            {
                // Value is the text of the first matching node, so later matches are ignored.
                ni = Nav.Select(XPath);
                if (ni.MoveNext() == true)
                    return ni.Current.Value;
                else //Se non lo trovo...
                    return DefaultValue;
            }
            catch
            {
                // Rethrowing leaves invalid XPath and navigator exceptions unchanged for the
                // caller.
                throw;
            }
        }
        /// <summary>
        /// Returns True if the XPath node exist, else false
        /// </summary>
        public static bool XmlNodeExist(XPathNavigator Nav, string XPath)
        {
            try
            {
                // Only whether one match exists is checked; the match count is never read.
                if (Nav.Select(XPath).MoveNext() == true)
                    return true;
                else
                    return false;
            }
            catch
            {
                throw;
            }
        }
        #endregion

    }
}
