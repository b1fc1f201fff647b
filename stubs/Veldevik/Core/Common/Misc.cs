// Stand-in for the Veldevik editor core (Veldevik.Common): small shared types.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Veldevik.Common
{
    /// <summary>The lines of a text.</summary>
    public interface IStringList : IList<string>
    {
        /// <summary>All lines joined with "\r\n".</summary>
        string Text { get; set; }
    }

    public class StringList : List<string>, IStringList
    {
        public StringList()
        {
        }

        public StringList(string text)
        {
            Text = text;
        }

        public string Text
        {
            get => string.Join("\r\n", this);
            set
            {
                Clear();
                AddRange((value ?? string.Empty).Replace("\r\n", "\n").Split('\n'));
            }
        }
    }

    /// <summary>One edit of the text: the range from StartPoint to EndPoint is replaced by Text.</summary>
    public interface ITextUndo
    {
        Point StartPoint { get; }

        Point EndPoint { get; }

        string Text { get; }

        string FileName { get; }
    }

    public interface ITextUndoList : IList<ITextUndo>
    {
    }

    public class TextUndo : ITextUndo
    {
        public TextUndo(Point startPoint, Point endPoint, string text, string fileName)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Text = text;
            FileName = fileName;
        }

        public TextUndo(int x, int y, string text, string fileName)
            : this(new Point(x, y), new Point(x, y), text, fileName)
        {
        }

        public Point StartPoint { get; }

        public Point EndPoint { get; }

        public string Text { get; }

        public string FileName { get; }

        public override string ToString() => $"({StartPoint.X},{StartPoint.Y})-({EndPoint.X},{EndPoint.Y}) \"{Text}\"";
    }

    public class TextUndoList : List<ITextUndo>, ITextUndoList
    {
    }

    public interface IUpdate
    {
        int UpdateCount { get; }

        int BeginUpdate();

        int EndUpdate();

        int DisableUpdate();

        int EnableUpdate();

        void Update();
    }

    public enum TechnologyEnvironment
    {
        DotNet,
        WinForms,
        WPF,
    }

    /// <summary>A list kept sorted by a comparer.</summary>
    public class SortList<T> : List<T>
    {
        public SortList()
        {
        }

        public SortList(IComparer<T> comparer)
        {
            Comparer = comparer;
        }

        public IComparer<T> Comparer { get; set; }

        /// <summary>Inserts the item at its sorted place; without a comparer it is appended.</summary>
        public new int Add(T item)
        {
            if (Comparer == null)
            {
                base.Add(item);
                return Count - 1;
            }

            int index = BinarySearch(item, Comparer);
            if (index < 0)
                index = ~index;
            Insert(index, item);
            return index;
        }

        /// <summary>
        /// Finds the first item the comparer finds equal to <paramref name="item"/>; when there is
        /// none, <paramref name="index"/> is where it would be inserted.
        /// </summary>
        public bool FindFirst(T item, out int index, IComparer<T> comparer)
        {
            comparer ??= Comparer ?? Comparer<T>.Default;
            int lo = 0, hi = Count - 1, found = -1;
            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                int c = comparer.Compare(this[mid], item);
                if (c == 0)
                {
                    found = mid;
                    hi = mid - 1;
                }
                else if (c < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }

            index = found >= 0 ? found : lo;
            return found >= 0;
        }
    }

    /// <summary>Captions of the editor.</summary>
    public static partial class StringConsts
    {
        public const string ReswordsInternalName = "Reswords";
        public static string CategoryAssemblies = "Assemblies";
        public static string CategoryClasses = "Classes";
        public static string CategoryConstants = "Constants";
        public static string CategoryDelegates = "Delegates";
        public static string CategoryEnums = "Enums";
        public static string CategoryEvents = "Events";
        public static string CategoryExtensionMethods = "Extension Methods";
        public static string CategoryFields = "Fields";
        public static string CategoryInterfaces = "Interfaces";
        public static string CategoryKeywords = "Keywords";
        public static string CategoryLocals = "Locals";
        public static string CategoryMethods = "Methods";
        public static string CategoryModules = "Modules";
        public static string CategoryNamespaces = "Namespaces";
        public static string CategoryOperators = "Operators";
        public static string CategoryParameters = "Parameters";
        public static string CategoryProperties = "Properties";
        public static string CategoryReferences = "References";
        public static string CategorySnippets = "Snippets";
        public static string CategoryStructs = "Structs";
        public static string PressTabToInsertDelegate = "Press TAB to insert";
    }

    public static class StringExtensions
    {
        /// <summary>The text with &amp;, &lt; and &gt; escaped for HTML.</summary>
        public static string ToHtml(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>The text without a leading <paramref name="prefix"/>.</summary>
        public static string TrimStart(this string text, string prefix)
        {
            if (text != null && !string.IsNullOrEmpty(prefix) && text.StartsWith(prefix, StringComparison.Ordinal))
                return text.Substring(prefix.Length);
            return text;
        }
    }

    public static class ColorHelper
    {
        /// <summary>The colour as "#RRGGBB".</summary>
        public static string ColorToHtml(Color color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        // Added for the WinForms control base (006 FlickerFreeControl).
        public static bool IsDark(Color color)
        {
            return color.GetBrightness() < 0.5f;
        }
    }

    public static class ValueExtensions
    {
    }

    /// <summary>Reports errors to the user; without a handler they go to the trace output.</summary>
    public static class ErrorHandler
    {
        public static Action<string> Handler { get; set; }

        public static void Error(string message)
        {
            if (Handler != null)
                Handler(message);
            else
                System.Diagnostics.Trace.TraceError(message);
        }
    }

    public static class AssemblyUtilities
    {
        /// <summary>An instance made by the type's parameterless constructor (public or not), or null when that fails.</summary>
        public static object SafeCreateInstance(Type type)
        {
            try
            {
                return type == null ? null : Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Veldevik.Common.Projects.DotNet
{
    /// <summary>A target framework of a .NET project, e.g. "net10.0".</summary>
    public class TargetFramework
    {
        public string Name { get; set; }
    }
}

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    /// <summary>Supplies the default assemblies of a project.</summary>
    public interface IDefaultAssembliesProvider
    {
        string[] GetDefaultAssemblies(Veldevik.Common.TechnologyEnvironment technology);
    }
}
