using Microsoft.AspNetCore.DataProtection;

namespace BeasBusiness.Others.Shared;

public interface ISessionEncryptionService
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}

public class SessionEncryptionService : ISessionEncryptionService
{
    private readonly Microsoft.AspNetCore.DataProtection.IDataProtector protector;

    public SessionEncryptionService(Microsoft.AspNetCore.DataProtection.IDataProtectionProvider dataProtectionProvider)
    {
        // Dedicated purpose string so the protection is cleanly separated from any
        // other ASP.NET Core data-protection use.
        protector = dataProtectionProvider.CreateProtector("BeasWeb.Sessions.v1");
    }

    /// <summary>
    /// Encrypts plaintext using ASP.NET Core DataProtection.
    /// </summary>
    public string Encrypt(string plainText)
    {
        // The output depends on the application's data-protection key ring, so it only decrypts
        // where that key ring is available.
        return protector.Protect(plainText);
    }

    /// <summary>
    /// Decrypts ciphertext produced by Encrypt.
    /// Throws <see cref="System.Security.Cryptography.CryptographicException"/> if the
    /// ciphertext is not valid under this protector (wrong key ring, legacy plaintext,
    /// tampered value) — callers must catch this when reading values that may predate
    /// encryption at rest.
    /// </summary>
    public string Decrypt(string cipherText)
    {
        return protector.Unprotect(cipherText);
    }
}
