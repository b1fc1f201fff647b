using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ApplicationLogic.Helper
{


	/// <summary>
	/// Helper class for handling string operations, including environment variable expansion, directory path normalization, file size formatting, and cryptographic hash generation.
	/// </summary>
	public class StringHelper
	{


		/// <summary>
		/// Expands environment variables in the input string using cross-platform syntax.
		/// </summary>
		/// <param name="input"> The input string containing environment variable placeholders. </param>
		/// <returns> The input string with environment variables expanded. </returns>
		public static string ExpandEnvironmentVariablesXPlat(string input)
		{
			// Null, empty and whitespace-only input is returned unchanged, so callers can get null
			// back.
			if (string.IsNullOrWhiteSpace(input))
			{
				return input;
			}
			// Any failure during expansion returns the input as far as it was expanded, never
			// throwing to the caller.
			try
			{
				// standard for windows
				input = Environment.ExpandEnvironmentVariables(input);
				// platform-agnostic patch for unix
				if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					// handles ${VAR}
					input = Regex.Replace(input, @"\$\{([^}]+)\}", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
					// handles $VAR
					input = Regex.Replace(input, @"\$([A-Za-z_][A-Za-z0-9_]*)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
				}
				// On non-Windows, %VAR% is expanded first, then ${VAR}, then $VAR; unknown
				// variables keep their original text because the match value is returned when the
				// lookup is null.
				return input;
			}
			catch
			{
				return input;
			}
		}

		/// <summary>
		/// Normalizes the input path to a consistent format: trimmed, full path, no trailing separators.
		/// </summary>
		/// <param name="inputPath"> The input directory path with or without trailing separator. </param>
		/// <returns> A normalized directory path or null if the input is invalid. </returns>
		public static string GetInitialDirectoryPath(string inputPath)
		{
			if (string.IsNullOrWhiteSpace(inputPath))
			{
				return null;
			}
			// Trimming before GetFullPath keeps surrounding blanks out of the resolved path;
			// relative input resolves against the current working directory.
			string path = inputPath.Trim();
			try
			{
				// Separators are trimmed only after resolving, so "C:\temp\" becomes "C:\temp". A
				// root such as "/" trims to an empty string.
				path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar,
													  Path.AltDirectorySeparatorChar).Trim();
			}
			catch
			{
				// An invalid path (for example one with illegal characters) yields null rather
				// than an exception.
				path = null;
			}
			return path;
		}

		/// <summary>
		/// Token containing all SI based speed units.
		/// </summary>
		private static string[] unitsPerSec = ["B/s", "KB/s", "MB/s", "GB/s", "TB/s"];

		/// <summary>
		/// Gets a human-readable string of a speed value in bytes per second.
		/// </summary>
		/// <param name="bytesPerSecond"> The speed in bytes per second. </param>
		/// <returns> A string representing the speed in appropriate units (B/s, KB/s, MB/s, GB/s, TB/s). Returns "-" for zero or negative values. </returns>
		public static string GetSpeedInfo(long bytesPerSecond)
		{
			if (bytesPerSecond <= 0)
			{
				return "-";
			}
			int index = 0;
			double value = bytesPerSecond;
			// Units step by 1024, not 1000. Example: 1536 gives 1.5 KB/s. The index cap keeps
			// values beyond TB/s in TB/s.
			while (value >= 1024 && index < unitsPerSec.Length - 1)
			{
				value /= 1024;
				index++;
			}
			// Format "0.##" drops trailing zeros, so 1024 prints as "1 KB/s", not "1.00 KB/s".
			return $"{value:0.##} {unitsPerSec[index]}";
		}

		/// <summary>
		/// Gets a human-readable string of a speed from a FileInfo instance.
		/// </summary>
		/// <param name="fi"> The FileInfo from which to extract the file length as speed. </param>
		/// <returns> A string representing the speed in appropriate units. Returns "-" if fileInfo is null. </returns>
		public static string GetSpeedInfo(FileInfo fi)
		{
			if (fi == null)
			{
				return "-";
			}
			// The file length is treated as a rate in bytes per second.
			return StringHelper.GetSpeedInfo(fi.Length);
		}

		/// <summary>
		/// Token containing all SI based size units.
		/// </summary>
		private static string[] unitsSize = ["B", "KB", "MB", "GB", "TB"];

		/// <summary>
		/// Gets a human-readable string of a file size in bytes.
		/// </summary>
		/// <param name="bytesTotal"> The file size in bytes. </param>
		/// <returns> A string representing the file size in appropriate units (B, KB, MB, GB, TB). Returns "-" for zero or negative values. </returns>
		public static string GetFileSizeString(long bytesTotal)
		{
			if (bytesTotal <= 0)
			{
				return "-";
			}
			int index = 0;
			double value = bytesTotal;
			// Same 1024 scaling as the speed text. Example: 3145728 gives "3 MB"; anything over
			// 1024 TB stays in TB.
			while (value >= 1024 && index < unitsSize.Length - 1)
			{
				value /= 1024;
				index++;
			}
			return $"{value:0.##} {unitsSize[index]}";
		}

		/// <summary>
		/// Gets a human-readable string of a file size from a FileInfo instance.
		/// </summary>
		/// <param name="fi"> The FileInfo instance from which to get the file size. </param>
		/// <returns> A string representing the file size in appropriate units. Returns "-" if fileInfo is null. </returns>
		public static string GetFileSizeString(FileInfo fi)
		{
			if (fi == null)
			{
				return "-";
			}
			return StringHelper.GetFileSizeString(fi.Length);
		}

		/// <summary>
		/// Gets the MD5 hash of a string of any length.
		/// </summary>
		/// <param name="input"> The input string to hash. </param>
		/// <returns> The MD5 hash as an uppercase hexadecimal string. Returns an empty string if the input is null or empty. </returns>
		public static string GetMD5HashString(string input)
		{
			// Whitespace-only input also returns an empty string, so an empty result cannot be
			// told apart from a failed hash.
			if (String.IsNullOrWhiteSpace(input))
			{
				return String.Empty;
			}
			string strHash = String.Empty;
			try
			{
				MD5 oMD5 = MD5.Create();
				// Input is trimmed before hashing here, but not in the SHA variants, so " a" and
				// "a" give the same MD5 but different SHA hashes.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input.Trim());
				bytes = oMD5.ComputeHash(bytes);
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (byte b in bytes)
				{
					// Each byte becomes two uppercase hex digits, so an MD5 result is always 32
					// characters.
					sb.Append(b.ToString("x2").ToUpper());
				}
				strHash = sb.ToString();
			}
			catch
			{
				strHash = String.Empty;
			}
			return strHash;
		}

		/// <summary>
		/// Gets the SHA256 hash of a string of any length.
		/// </summary>
		/// <param name="input"> The input string to hash. </param>
		/// <returns> The SHA256 hash as an uppercase hexadecimal string. Returns an empty string if the input is null or empty. </returns>
		public static string GetSHA256String(string input)
		{
			if (String.IsNullOrWhiteSpace(input))
			{
				return String.Empty;
			}
			string strHash = String.Empty;
			try
			{
				using (SHA256 oSHA256 = SHA256.Create())
				{
					// Untrimmed UTF-8 bytes are hashed; the result is 64 uppercase hex characters.
					byte[] bytes = oSHA256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					for (int i = 0; i < bytes.Length; i++)
					{
						sb.Append(bytes[i].ToString("x2").ToUpper());
					}
					return sb.ToString();
				}
			}
			catch
			{
				strHash = String.Empty;
			}
			return strHash;
		}

		/// <summary>
		/// Gets the SHA512 hash of a string of any length.
		/// </summary>
		/// <param name="input"> The input string to hash. </param>
		/// <returns> The SHA512 hash as an uppercase hexadecimal string. Returns an empty string if the input is null or empty. </returns>
		public static string GetSHA512String(string input)
		{
			if (String.IsNullOrWhiteSpace(input))
			{
				return String.Empty;
			}
			string strHash = String.Empty;
			try
			{
				using (var oSHA512 = System.Security.Cryptography.SHA512.Create())
				{
					// Untrimmed UTF-8 bytes are hashed; the result is 128 uppercase hex
					// characters.
					byte[] bytes = oSHA512.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					for (int i = 0; i < bytes.Length; i++)
					{
						sb.Append(bytes[i].ToString("x2").ToUpper());
					}
					return sb.ToString();
				}
			}
			catch
			{
				strHash = String.Empty;
			}
			return strHash;
		}

		/// <summary>
		/// Truncates the input string to a maximum length, appending a suffix if truncated.
		/// </summary>
		/// <param name="input"> The input string to truncate. </param>
		/// <param name="maxlen"> The maximum length of the output string. </param>
		/// <param name="suffix"> The suffix to append if truncated (default: "..."). </param>
		/// <returns> The truncated string or an empty string if input is null or maxlen is non-positive. </returns>
		public static string GetMaxLenSubstring(string input, int maxlen, string suffix = "...")
		{
			// Empty input or a non-positive maxlen gives an empty string, not the input.
			if (string.IsNullOrEmpty(input) || maxlen <= 0)
			{
				return string.Empty;
			}
			if (input.Length > maxlen)
			{
				// The suffix is added after cutting, so the result can be longer than maxlen.
				// Example: maxlen 5 with "..." gives 8 characters.
				input = input.Substring(0, maxlen);
				if (!string.IsNullOrEmpty(suffix))
				{
					input += suffix;
				}
			}
			return input;
		}

		/// <summary>
		/// The name as a file name: characters a file name must not hold become '_', blanks at the ends go; an empty
		/// name gives "openAnalyzerX".
		/// </summary>
		public static string CleanFileName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return "openAnalyzerX";
			}
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return name.Trim();
		}
	}
}
