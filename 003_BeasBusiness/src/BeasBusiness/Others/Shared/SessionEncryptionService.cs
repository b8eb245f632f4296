using Microsoft.AspNetCore.DataProtection;


namespace BeasBusiness.Others.Shared
{
    public class SessionEncryptionService : ISessionEncryptionService
    {
        private readonly IDataProtector _protector;

        // The purpose string is versioned so the key set can be cut over later.
        public SessionEncryptionService(IDataProtectionProvider dataProtectionProvider)
        {
            // Changing this purpose string makes every session already issued fail to decrypt.
            _protector = dataProtectionProvider.CreateProtector("BeasWeb.Sessions.v1");
        }

        public string Encrypt(string plainText) => _protector.Protect(plainText);
        /// <summary>
        /// Unprotect throws on tampered text, or on text protected under another purpose or another
        /// key ring.
        /// </summary>
        public string Decrypt(string cipherText) => _protector.Unprotect(cipherText);
    }
}
