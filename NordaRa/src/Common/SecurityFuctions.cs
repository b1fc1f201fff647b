using System;

namespace NordaRa.Common
{
    public static class SecurityFuctions
    {
        /// <summary>
        /// Encrypts a value kept in the user's dynamic settings (proxy user and password), with a
        /// key bound to the current user and machine.
        /// </summary>
        public static string EncryptTD(string value)
        {
            return StringFunctions.EncryptString(value, Environment.UserName + "@" + Environment.MachineName);
        }

        /// <summary>
        /// Reads a value written by EncryptTD (same user and machine).
        /// </summary>
        public static string DecryptTD(string value)
        {
            return StringFunctions.DecryptString(value, Environment.UserName + "@" + Environment.MachineName);
        }
    }
}
