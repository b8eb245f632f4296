// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData / CryptProtectData), which only
// Windows has. Same surface. On Windows it hands on to DPAPI itself (crypt32); elsewhere the secret is sealed
// with AES-GCM under a per-scope key that this machine keeps in a file (DPAPI_STANDIN_KEY_DIR, else
// ~/.dpapi-standin), so only this machine (and, for CurrentUser, this account) can open it again. The optional
// entropy is bound in as associated data, as DPAPI binds it.
using System.Runtime.InteropServices;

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
        if (OperatingSystem.IsWindows())
            return Crypt32.Run(userData, optionalEntropy, scope, protect: true);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        // Off Windows the blob is nonce (12 bytes), tag (16 bytes), then ciphertext, which is not
        // DPAPI's format, so a blob sealed on one side cannot be opened on the other. For example,
        // 5 secret bytes give 12 + 16 + 5 = 33 bytes.
        var sealedData = new byte[NonceSize + TagSize + userData.Length];
        using var aes = new AesGcm(Key(scope), TagSize);
        aes.Encrypt(nonce, userData, sealedData.AsSpan(NonceSize + TagSize), sealedData.AsSpan(NonceSize, TagSize), optionalEntropy);
        nonce.CopyTo(sealedData, 0);
        return sealedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (OperatingSystem.IsWindows())
            return Crypt32.Run(encryptedData, optionalEntropy, scope, protect: false);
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
        // DPAPI lets any account on the machine open a LocalMachine blob. Here machine.key sits
        // under the caller's own profile unless DPAPI_STANDIN_KEY_DIR points elsewhere, and its
        // mode is owner-only, so only the account that made the key can open a LocalMachine blob.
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

    // DPAPI proper, where Windows provides it.
    private static class Crypt32
    {
        private const int UiForbidden = 0x1, LocalMachine = 0x4;

        [StructLayout(LayoutKind.Sequential)]
        private struct Blob { public int Size; public IntPtr Data; }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptProtectData(ref Blob data, string? description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob result);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptUnprotectData(ref Blob data, IntPtr description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, out Blob result);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr memory);

        public static byte[] Run(byte[] input, byte[]? entropy, DataProtectionScope scope, bool protect)
        {
            var inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            var entropyHandle = GCHandle.Alloc(entropy ?? [], GCHandleType.Pinned);
            try
            {
                var data = new Blob { Size = input.Length, Data = inputHandle.AddrOfPinnedObject() };
                var salt = new Blob { Size = entropy?.Length ?? 0, Data = entropyHandle.AddrOfPinnedObject() };
                var flags = UiForbidden | (scope == DataProtectionScope.LocalMachine ? LocalMachine : 0);
                var ok = protect
                    ? CryptProtectData(ref data, null, ref salt, IntPtr.Zero, IntPtr.Zero, flags, out var result)
                    : CryptUnprotectData(ref data, IntPtr.Zero, ref salt, IntPtr.Zero, IntPtr.Zero, flags, out result);
                if (!ok)
                    throw new CryptographicException(Marshal.GetLastPInvokeError());
                try
                {
                    var output = new byte[result.Size];
                    Marshal.Copy(result.Data, output, 0, result.Size);
                    return output;
                }
                finally
                {
                    LocalFree(result.Data);
                }
            }
            finally
            {
                inputHandle.Free();
                entropyHandle.Free();
            }
        }
    }
}
