using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NordaRa.Common
{
    public static class StringFunctions
    {
        private static readonly string[] _fileSizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };
        private static readonly string[] _engineeringPrefixes = { "", "k", "M", "G", "T", "P", "E" };

        /// <summary>
        /// Bytes in the largest unit (1024 steps) that keeps the number at least 1, two decimals at
        /// most: 1536 gives "1,5 KB" under de-DE.
        /// </summary>
        public static string FileSizeNotation(long bytes)
        {
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < _fileSizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##") + " " + _fileSizeUnits[unit];
        }

        /// <summary>
        /// A duration in seconds as seconds, minutes or hours, the number in the given format
        /// ("0.##" when empty): 90 gives "1,5 min" under de-DE.
        /// </summary>
        public static string DurationNotation(double seconds, string format)
        {
            if (string.IsNullOrEmpty(format))
                format = "0.##";

            if (Math.Abs(seconds) >= 3600)
                return (seconds / 3600).ToString(format) + " h";
            if (Math.Abs(seconds) >= 60)
                return (seconds / 60).ToString(format) + " min";
            return seconds.ToString(format) + " s";
        }

        /// <summary>
        /// The number scaled by a power of 1000 with its prefix (k, M, G, ...), the mantissa in the
        /// given format: 12345 with "0.0" gives "12.3 k" under en-US. Below 1000 no prefix.
        /// </summary>
        public static string ToEngineeringNotation(double value, string format)
        {
            int prefix = 0;
            double mantissa = value;
            while (Math.Abs(mantissa) >= 1000 && prefix < _engineeringPrefixes.Length - 1)
            {
                mantissa /= 1000;
                prefix++;
            }
            string text = mantissa.ToString(format);
            return prefix == 0 ? text : text + " " + _engineeringPrefixes[prefix];
        }

        /// <summary>
        /// Kölner Phonetik code of a text: words that sound alike in German get the same digits,
        /// e.g. "Meier", "Mayer" and "Maier" give "67". Null gives "".
        /// </summary>
        public static string KoelnerPhonetic(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            string word = text.ToUpperInvariant()
                .Replace("Ä", "A").Replace("Ö", "O").Replace("Ü", "U").Replace("ß", "S");

            var codes = new StringBuilder();
            for (int i = 0; i < word.Length; i++)
            {
                char c = word[i];
                char prev = i > 0 ? word[i - 1] : '\0';
                char next = i < word.Length - 1 ? word[i + 1] : '\0';
                string code;

                switch (c)
                {
                    case 'A': case 'E': case 'I': case 'J': case 'O': case 'U': case 'Y':
                        code = "0"; break;
                    case 'H':
                        code = "-"; break;
                    case 'B':
                        code = "1"; break;
                    case 'P':
                        code = next == 'H' ? "3" : "1"; break;
                    case 'D': case 'T':
                        code = (next == 'C' || next == 'S' || next == 'Z') ? "8" : "2"; break;
                    case 'F': case 'V': case 'W':
                        code = "3"; break;
                    case 'G': case 'K': case 'Q':
                        code = "4"; break;
                    case 'C':
                        if (i == 0)
                            code = "AHKLOQRUX".IndexOf(next) >= 0 ? "4" : "8";
                        else if (prev == 'S' || prev == 'Z')
                            code = "8";
                        else
                            code = "AHKOQUX".IndexOf(next) >= 0 ? "4" : "8";
                        break;
                    case 'X':
                        code = (prev == 'C' || prev == 'K' || prev == 'Q') ? "8" : "48"; break;
                    case 'L':
                        code = "5"; break;
                    case 'M': case 'N':
                        code = "6"; break;
                    case 'R':
                        code = "7"; break;
                    case 'S': case 'Z':
                        code = "8"; break;
                    default:
                        code = ""; break; // other characters carry no sound
                }
                codes.Append(code);
            }

            // Collapse repeated digits (an H in between does not separate them), then drop the Hs,
            // then drop every 0 except a leading one.
            var collapsed = new StringBuilder();
            char last = '\0';
            foreach (char c in codes.ToString())
            {
                if (c == '-')
                    continue;
                if (c != last)
                    collapsed.Append(c);
                last = c;
            }

            var result = new StringBuilder();
            for (int i = 0; i < collapsed.Length; i++)
            {
                if (collapsed[i] != '0' || i == 0)
                    result.Append(collapsed[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Encrypts text the program itself stores (script sources, passwords) with AES; the keys
        /// are derived from psKey. The result is Base64 of salt, IV, cipher text and an HMAC-SHA256
        /// over those three. Null gives null.
        /// </summary>
        public static string EncryptString(string psText, string psKey)
        {
            if (psText == null)
                return null;

            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] keys = DeriveKey(psKey, salt);
            using (Aes aes = Aes.Create())
            {
                aes.Key = keys.AsSpan(0, 32).ToArray();
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(psText);
                        cs.Write(plain, 0, plain.Length);
                    }
                    byte[] mac = HMACSHA256.HashData(keys.AsSpan(32), ms.ToArray());
                    ms.Write(mac, 0, mac.Length);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString with the same key. Null or empty gives "". A wrong key or
        /// damaged text throws a CryptographicException (or a FormatException).
        /// </summary>
        public static string DecryptString(string psEncrypted, string psKey)
        {
            if (string.IsNullOrEmpty(psEncrypted))
                return "";

            byte[] data = Convert.FromBase64String(psEncrypted);
            if (data.Length < 64)
                throw new CryptographicException("The encrypted text is too short.");

            byte[] salt = new byte[16];
            byte[] iv = new byte[16];
            Array.Copy(data, 0, salt, 0, 16);
            Array.Copy(data, 16, iv, 0, 16);
            byte[] keys = DeriveKey(psKey, salt);
            int macStart = data.Length - 32;
            byte[] mac = HMACSHA256.HashData(keys.AsSpan(32), data.AsSpan(0, macStart));
            if (!CryptographicOperations.FixedTimeEquals(mac, data.AsSpan(macStart)))
                throw new CryptographicException("The key does not fit or the encrypted text was changed.");

            using (Aes aes = Aes.Create())
            {
                aes.Key = keys.AsSpan(0, 32).ToArray();
                aes.IV = iv;
                using (var ms = new MemoryStream(data, 32, macStart - 32))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static byte[] DeriveKey(string psKey, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(psKey ?? "", salt, 10_000, HashAlgorithmName.SHA256, 64);
        }
    }
}
