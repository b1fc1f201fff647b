using System.Text;
using System.Text.RegularExpressions;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Prepares messages for console output (headless mode and the script console print).
    /// </summary>
    public static class ConsolePrintHelper
    {
        /// <summary>
        /// Returns the message as one console line: with replaceWhitespace, line breaks, tabs and runs of
        /// whitespace become single blanks. Wrapped at the console width when writing to a terminal.
        /// </summary>
        public static string GetConsoleReadyMessageLine(string message, bool replaceWhitespace)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }

            string line = replaceWhitespace ? Regex.Replace(message, @"\s+", " ").Trim() : message;

            int width = GetConsoleWidth();
            if (width <= 1 || line.Length < width || !replaceWhitespace)
            {
                return line;
            }

            // wrap at blanks
            StringBuilder sb = new StringBuilder();
            int lineLength = 0;
            foreach (string word in line.Split(' '))
            {
                if (lineLength > 0 && lineLength + 1 + word.Length >= width)
                {
                    sb.Append(Environment.NewLine);
                    lineLength = 0;
                }
                else if (lineLength > 0)
                {
                    sb.Append(' ');
                    lineLength++;
                }
                sb.Append(word);
                lineLength += word.Length;
            }
            return sb.ToString();
        }

        private static int GetConsoleWidth()
        {
            try
            {
                if (Console.IsOutputRedirected)
                {
                    return 0;
                }
                return Console.WindowWidth;
            }
            catch
            {
                return 0;
            }
        }
    }
}
