using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace BeasBusiness.Others.Utils
{
    /// <summary>
    /// Protects secrets kept in the settings (database password, client secrets, the MCP key) with
    /// Windows DPAPI, machine scope, as base64 text; a stored value may carry an <c>ENCRYPTED:</c> prefix.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class EncryptionHelper
    {
        private const string Prefix = "ENCRYPTED:";

        public static string Encrypt(string plaintext)
        {
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plaintext), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(bytes);
        }

        public static string Decrypt(string stored)
        {
            var base64 = stored.StartsWith(Prefix, StringComparison.Ordinal) ? stored[Prefix.Length..] : stored;
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(base64.Trim()), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
