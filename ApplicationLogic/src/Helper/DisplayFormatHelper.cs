using System.Globalization;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Checks display formats (format masks) against the data type of a column.
    /// </summary>
    public static class DisplayFormatHelper
    {
        /// <summary>
        /// True when the format can be applied to values of the given type. A blank format always
        /// applies (it means "no format"). Numbers, dates and times take a format when formatting a
        /// sample value with it succeeds; text, bool and GUID values take none.
        /// </summary>
        public static bool IsApplicable(string format, Type dataType)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return true;
            }
            if (dataType == null)
            {
                return false;
            }
            Type type = Nullable.GetUnderlyingType(dataType) ?? dataType;
            IFormattable sample = GetSample(type);
            if (sample == null)
            {
                return false;
            }
            try
            {
                sample.ToString(format, CultureInfo.CurrentCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static IFormattable GetSample(Type type)
        {
            if (type == typeof(decimal)) return 1234.5m;
            if (type == typeof(double)) return 1234.5d;
            if (type == typeof(float)) return 1234.5f;
            if (type == typeof(long)) return 1234L;
            if (type == typeof(int)) return 1234;
            if (type == typeof(short)) return (short)1234;
            if (type == typeof(DateTime)) return new DateTime(2000, 1, 31, 13, 14, 15);
            if (type == typeof(DateTimeOffset)) return new DateTimeOffset(2000, 1, 31, 13, 14, 15, TimeSpan.Zero);
            if (type == typeof(TimeSpan)) return new TimeSpan(1, 2, 3);
            return null;
        }
    }
}
