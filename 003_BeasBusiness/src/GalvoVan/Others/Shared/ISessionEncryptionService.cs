namespace BeasBusiness.Others.Shared;

/// <summary>
/// Symmetric encryption of short strings for at-rest storage.
/// </summary>
public interface ISessionEncryptionService
{
  string Encrypt(string plainText);

  /// <summary>
  /// Takes the output of Encrypt; the two must round-trip to the same text.
  /// </summary>
  string Decrypt(string cipherText);
}
