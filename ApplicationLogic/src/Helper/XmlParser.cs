using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ApplicationLogic.Helper
{


	/// <summary>
	/// provides methods for parsing and querying XML structures using LINQ to XML.
	/// </summary>
	public class XmlParser
	{


		/// <summary>
		/// Finds all leaf elements (elements with no child elements) in an XML file and stores their paths and values.
		/// </summary>
		/// <param name="xmlFilePath"> The file path of the XML file to parse. </param>
		/// <param name="results"> A sorted dictionary to store leaf element paths (as keys) and their values. Initialized if null. </param>
		/// <param name="rxFilter"> An optional regex filter to include only leaf elements with values matching the pattern. </param>
		public static void FindLeafElements(string xmlFilePath, ref SortedDictionary<string, string> results, Regex rxFilter = null)
		{
			if (results == null)
			{
				results = new SortedDictionary<string, string>();
			}
			try
			{
				// Any load or parse error is swallowed; results then stay as they were, or empty
				// if they were just created.
				XDocument xmlFile = XDocument.Load(xmlFilePath);
				TraverseXmlAndStore(xmlFile.Root, String.Empty, ref results, rxFilter);
			}
			catch
			{
				// fail silently, no parse result
			}
		}

		/// <summary>
		/// Walks the element tree recursively and stores the path and trimmed value of every leaf element.
		/// </summary>
		/// <param name="element"> The element to process. </param>
		/// <param name="currentPath"> The path of the parent element. </param>
		/// <param name="results"> The dictionary receiving leaf element paths and values. Existing paths are kept. </param>
		/// <param name="rxFilter"> An optional regex filter; if given, only non-empty matching values are stored. </param>
		private static void TraverseXmlAndStore(XElement element, string currentPath, ref SortedDictionary<string, string> results, Regex rxFilter = null)
		{
			// Paths use local names only, so namespaces are dropped. Sibling elements with the
			// same name produce the same path.
			string path = currentPath + "/" + element.Name.LocalName;
			if (element.HasElements)
			{
				foreach (XElement child in element.Elements())
				{
					TraverseXmlAndStore(child, path, ref results, rxFilter);
				}
				return;
			}
			string value = element.Value.Trim();
			// With no filter, empty leaves are stored too. With a filter, empty values are never
			// stored.
			if (rxFilter == null || (!String.IsNullOrEmpty(value) && rxFilter.IsMatch(value)))
			{
				// TryAdd keeps the first value for a repeated path; later same-named leaves are
				// skipped.
				results.TryAdd(path, value);
			}
		}
	}
}
