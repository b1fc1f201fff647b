using System;
using System.Collections.Generic;
using System.Linq;

namespace OAXMcpTools
{
    /// <summary>
    /// Which data classes may leave this instance at all.
    /// </summary>
    public interface IOaxEgressPolicy
    {
        bool IsAllowed(OaxDataClass dataClass);

        string Describe();
    }

    /// <summary>
    /// The deployment grant: the licensed data classes from the settings (McpAllowedDataClasses). A
    /// class not named is never served, whatever the user releases in a project.
    /// </summary>
    public sealed class OaxEgressPolicy : IOaxEgressPolicy
    {
        private readonly HashSet<OaxDataClass> _allowed;

        public OaxEgressPolicy(IEnumerable<OaxDataClass> allowed)
        {
            _allowed = new HashSet<OaxDataClass>(allowed ?? Enumerable.Empty<OaxDataClass>());
        }

        /// <summary>
        /// Reads a list of class names separated by ';', ',' or blanks; either spelling of a class is
        /// accepted, case is ignored. Names that are no data class are handed back in unknown and
        /// otherwise ignored.
        /// </summary>
        public static OaxEgressPolicy Parse(string text, out List<string> unknown)
        {
            unknown = new List<string>();
            var allowed = new List<OaxDataClass>();

            foreach (var name in (text ?? string.Empty).Split(new[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Numbers are no class names, although Enum.TryParse would take them.
                if (!char.IsDigit(name[0]) && name[0] != '-'
                    && Enum.TryParse(name, ignoreCase: true, out OaxDataClass dataClass)
                    && Enum.IsDefined(dataClass))
                {
                    allowed.Add(dataClass);
                }
                else
                {
                    unknown.Add(name);
                }
            }

            return new OaxEgressPolicy(allowed);
        }

        public bool IsAllowed(OaxDataClass dataClass) => _allowed.Contains(dataClass);

        public string Describe()
        {
            return _allowed.Count == 0
                ? "none"
                : string.Join(", ", _allowed.OrderBy(dataClass => (int)dataClass).Select(OaxDataClasses.NameOf));
        }
    }

    public static class OaxDataClasses
    {
        /// <summary>
        /// The one name a data class is reported under (tool activity, logs).
        /// </summary>
        public static string NameOf(OaxDataClass dataClass)
        {
            return dataClass switch
            {
                OaxDataClass.Structure => "ProjectStructure",
                OaxDataClass.AppDocumentation => "AppDocs",
                OaxDataClass.ParameterValues => "ParameterValues",
                OaxDataClass.ColumnStatistics => "ColumnStatistics",
                OaxDataClass.Execution => "Execution",
                OaxDataClass.Resources => "Resources",
                OaxDataClass.ConceptDocs => "ConceptDocs",
                OaxDataClass.EffectReferences => "EffectReferences",
                _ => dataClass.ToString()
            };
        }

        /// <summary>
        /// Whether the policy serves anything of the user's own (project content, resources, runs).
        /// Documentation alone is the same for everybody and needs no pairing.
        /// </summary>
        public static bool ServesUserContent(IOaxEgressPolicy policy)
        {
            if (policy is null)
            {
                return false;
            }

            return policy.IsAllowed(OaxDataClass.Structure)
                || policy.IsAllowed(OaxDataClass.ParameterValues)
                || policy.IsAllowed(OaxDataClass.ColumnStatistics)
                || policy.IsAllowed(OaxDataClass.Execution)
                || policy.IsAllowed(OaxDataClass.Resources)
                || policy.IsAllowed(OaxDataClass.EffectReferences);
        }
    }
}
