// Stand-in for the Veldevik editor core helpers Veldevik.Common.MathUtilities and PathUtilities (not in this
// commit): the members the WPF debug editor (005) calls, doing the plain thing their names say.
using System;
using System.IO;

namespace Veldevik.Common
{
    public static class MathUtilities
    {
        /// <summary>Limits <paramref name="value"/> to the range from <paramref name="min"/> to <paramref name="max"/>; <paramref name="min"/> wins when the range is empty.</summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value > max)
                value = max;
            if (value < min)
                value = min;
            return value;
        }
    }

    public static class PathUtilities
    {
        /// <summary>Whether <paramref name="path"/> is a usable file system path (not empty, no invalid characters).</summary>
        public static bool IsPathValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return false;
            }
        }
    }
}
