/*
 * Orders project file paths for the tree: directory first, in descending case-insensitive order,
 * then file name without extension, then an extension key in which the language's code extension
 * ranks first.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.Editor.Common.Wpf
{
    public partial class SolutionExplorer
    {
        internal class FileComparer : IComparer<string>
        {
            private string langExt;

            public FileComparer(string langExt)
            {
                this.langExt = langExt;
            }

            public int Compare(string? x, string? y)
            {
                // The arguments are swapped, so directories sort in descending order; files in
                // "Views" come before root files.
                int result = string.Compare(Path.GetDirectoryName(y), Path.
                    GetDirectoryName(x), StringComparison.InvariantCultureIgnoreCase);
                if (result == 0)
                {
                    var xs = Path.GetFileNameWithoutExtension(x);
                    var ys = Path.GetFileNameWithoutExtension(y);

                    result = string.Compare(xs, ys, StringComparison.OrdinalIgnoreCase);
                }

                if (result == 0)
                {
                    var xs = GetExtension(x);
                    var ys = GetExtension(y);

                    result = string.Compare(xs, ys, StringComparison.OrdinalIgnoreCase);
                }

                return result;
            }

            /// <summary>
            /// With langExt "cs": "Form1.cs" gives an empty key, "Form1.Designer.cs" gives
            /// ".Designer.cs", and "Form1.resx" gives ".resx".
            /// </summary>
            private string GetExtension(string? file)
            {
                var result = Path.GetExtension(file);
                var designExt = $".Designer.{langExt}";
                if (file.EndsWith(designExt))
                    result = designExt;
                else if (result == $".{langExt}")
                    return string.Empty;
                return result;
            }
        }
    }
}
