// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData / CryptProtectData), which only
// Windows has. Same surface; the secret is sealed with AES-GCM under a per-scope key that this machine keeps
// in a file (DPAPI_STANDIN_KEY_DIR, else ~/.dpapi-standin), so only this machine (and, for CurrentUser, this
// account) can open it again. The optional entropy is bound in as associated data, as DPAPI binds it.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser = 0,
    LocalMachine = 1,
}

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var sealedData = new byte[NonceSize + TagSize + userData.Length];
        using var aes = new AesGcm(Key(scope), TagSize);
        aes.Encrypt(nonce, userData, sealedData.AsSpan(NonceSize + TagSize), sealedData.AsSpan(NonceSize, TagSize), optionalEntropy);
        nonce.CopyTo(sealedData, 0);
        return sealedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (encryptedData.Length < NonceSize + TagSize)
            throw new CryptographicException("The data is invalid.");
        var plain = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(Key(scope), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), plain, optionalEntropy);
        return plain;
    }

    // One key per scope, made on first use and kept readable only by its owner.
    private static byte[] Key(DataProtectionScope scope)
    {
        var directory = Environment.GetEnvironmentVariable("DPAPI_STANDIN_KEY_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dpapi-standin");
        var path = Path.Combine(directory, scope == DataProtectionScope.LocalMachine ? "machine.key" : "user.key");
        if (File.Exists(path))
            return File.ReadAllBytes(path);

        Directory.CreateDirectory(directory);
        var key = RandomNumberGenerator.GetBytes(32);
        try
        {
            using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            stream.Write(key);
            return key;
        }
        catch (IOException) when (File.Exists(path))
        {
            // Another process made the key first.
            return File.ReadAllBytes(path);
        }
    }
}
